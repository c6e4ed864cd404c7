/*
 * Names every localized text used by the shell window: ribbon buttons, menus, and the update,
 * settings, about, device-selection, support and reconnect dialogs, one member per text.
 */
using System;

namespace FenviZo.Shell.Localization
{
    public enum ShellLocalizationKey
    {
        /// <summary>
        /// As the first member, Empty has value 0, which is also the default of an unset key.
        /// </summary>
        Empty,
        /// <summary>
        /// Members take integer values in declaration order, so inserting a key before others
        /// shifts the numbers of every key after it, which matters wherever a key is stored or
        /// mapped by number.
        /// </summary>
        ConnectRibbonButton,
        DisconnectRibbonButton,
        SettingRibbonButton,
        UpdateRibbonButton,
        SupportRibbonButton,
        HelpRibbonButton,

        Help,
        File,

        Update,
        Download,
        CheckForUpdate,
        CurrentVersion,
        LastestVersion,
        ForMoreInfomation,
        SoftwareWebpage,
        CanUpdate,
        ServerUnavailable,
        NoSoftwareAvailable,
        NoNeedToUpdate,
        ParsingError,

        Settings,


        SLMPanelFilp,
        HorizontalFilp,
        VerticalFilp,
        On,
        Off,
        SLMPanelTemperatureThreshold,
        ScreenID,
        Miscellaneous,

        About,
        Options,
        Language,
        Theme,
        Dark,
        Light,
        Version,
        Manual,
        SDKManual,
        SeeTheManual,
        SeeTheSDKManual,
        ViewCPPSDK,
        ViewLabViewSDK,
        ViewPythonSDK,
        License,
        ViewLicense,
        ViewDetailInfo,

        SelectDeviceWindowTitle,
        SN,
        FriendlyName,
        Description,
        Connection,
        Refresh,
        OK,
        Cancel,
        Port,

        Support,
        LogInfo,
        CopyToClipboard,
        SaveToDisk,
        SupportWindowDescription1,
        SupportWindowDescription2,

        DownloadError,
        DownloadCompleted,
        Save,
        Load,


        GeneralReconnectStr,
        ConnectStr,
        DisconnectStr,
        ReconectBtnStr,
        ReconnectWindowHeader,
        PhaseStrokeMode,
        FullWave,
        HalfWave,
        PersistCurrentSetting,
        TestPattern,
        DiagnosisUseStairPattern,

        SensorSetting,
        SensorMode,
        TemperatureWindow,
        Min,
        Max,
        LK220Settings,
        LK220SN

    }
}
