/*
 * Names the plug-in's texts. When read through LocalizationServiceTemplate, each member's name is
 * the key looked up in the text tables. Renaming a member therefore means renaming its line in
 * every table, or the text falls back to English and then to the bare name. The lookup goes by
 * name, not by numeric value.
 */
namespace FenviZo.Plugin.Localization
{
    /// <summary>
    /// The plug-in's texts; Localization/PluginLocalziationKey.en.txt holds the English ones.
    /// </summary>
    public enum PluginLocalziationKey
    {
        // messages
        ConnectFailedInfo,
        ConnectFailedNoHdmi,
        ConnectFailedNoPower,
        SingleScreenError,
        ItemNumberOfCustomizationInvalid,
        LK220Disconnected,
        LoadProfileFailed,
        LoadProfileSucceeded,
        ProfileDeviceMismatch,
        RotationInfo,
        SaveImageFailed,
        SaveProfileFailed,
        SaveProfileSucceeded,
        SequenceIsRunning,
        SequenceStopped,
        StateError,
        StateNoDevice,
        StateNormal,
        StateWarning,

        // sequence and overlapping lists
        Sequence,
        Overlapping,
        Add,
        Remove,
        Clear,
        ApplyToAll,
        Start,
        Pause,
        Continue,
        Stop,
        Continuous,
        Cycles,
        Name,
        DurationMs,
        Overlap,
        AddToSequence,

        // image settings
        ImageSettings,
        FullWave,
        HalfWave,
        Frame,
        /// <summary>
        /// Frame, File, CGH and Pattern have the same names and order as the DisplayMode members.
        /// </summary>
        File,
        CGH,
        Pattern,
        GrayLevel,
        ImageFile,
        ResizeMode,
        /// <summary>
        /// Center, Fit, Fill and Stretch have the same names and order as the ResizeType members.
        /// </summary>
        Center,
        Fit,
        Fill,
        Stretch,
        WavelengthNm,
        FocalLengthMm,
        InvertImage,
        Tilt,
        /// <summary>
        /// FresnelLens, Diffraction, Vortex and CubicPhase have the same names and order as the
        /// PatternType members.
        /// </summary>
        FresnelLens,
        Diffraction,
        Vortex,
        CubicPhase,
        DeviationDeg,
        RotationDeg,
        Order,
        Alpha,
        CGHPreview,

        // image tools
        RotateLeft,
        RotateRight,
        FlipVertical,
        FlipHorizontal,
        Reset,
        DisplayOnSLM,
        ClearSLM,
        SavePicture
    }
}
