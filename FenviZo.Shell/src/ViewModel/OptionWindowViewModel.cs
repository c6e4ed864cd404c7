/*
 * Backs an options window by mirroring device settings as bindable properties: flips, phase stroke
 * mode, test pattern and output display come from an EXULUSDataService, while LK220 connection,
 * sensor mode and temperature window come from an ILK220ConnectService. The constructor reads the
 * current hardware state straight into backing fields, so the setters, which push each user change
 * to hardware, don't fire while loading. Devices whose description contains "HD" also get phase
 * stroke, test pattern and a generated diffraction preview. Devices whose description contains
 * "HP" get the LK220 section, which is also kept in step through LK220ConnectionChangedEvent.
 * Hardware failures are caught and logged to a per-device file instead of being thrown.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenviZo.Plugin.Model;
using FenviZo.Shared;
using FenviZo.Shared.Common;
using FenviZo.Shared.Event;
using FenviZo.Shared.Helper;
using FenviZo.Shared.Interfaces;

namespace FenviZo.Shell.ViewModel
{
    public class OptionWindowViewModel : BindableBase
    {
        // 水平翻转开关
        bool horizontalFlipOn;
        public bool HorizontalFlipOn
        {
            get { return horizontalFlipOn; }
            set
            {
                // Returns early when the value is unchanged or when there is no data service
                // (parameterless constructor), so a flip is never stored without also being sent
                // to hardware.
                if (horizontalFlipOn == value) return;
                if (dataService == null) return;
                if (SetProperty(ref horizontalFlipOn, value))
                {
                    dataService.SetHorizontalFlip(value);
                }
            }
        }
        // 垂直翻转开关
        bool verticalFlipOn;
        public bool VerticalFlipOn
        {
            get { return verticalFlipOn; }
            set
            {
                if (verticalFlipOn == value) return;
                if (dataService == null) return;
                if (SetProperty(ref verticalFlipOn, value))
                {
                    dataService.SetVerticalFlip(value);
                }
            }
        }
        public bool IsConnected
        {
            // A device counts as connected whenever its serial number is non-empty.
            get { return !string.IsNullOrEmpty(ThorlabsProduct.SerialNo); }
        }
        public bool IsHDDevice
        {
            // A null description yields false instead of throwing; the check is a case-sensitive
            // substring match, so any description containing "HD" qualifies.
            get { return ThorlabsProduct.ProductDescription?.Contains("HD") ?? false; }
        }
        public bool IsHPDevice
        {
            get { return ThorlabsProduct.ProductDescription?.Contains("HP") ?? false; }
        }
        int selectedPhaseStrokeIndex;
        public int SelectedPhaseStrokeIndex
        {
            get { return selectedPhaseStrokeIndex; }
            set
            {
                if (SetProperty(ref selectedPhaseStrokeIndex, value))
                {
                    // Index 1 selects the enabled mode and any other index, e.g. 0, disables it;
                    // the event is published for every data service, but only an HDx service gets
                    // the hardware call.
                    var modeEnabled = value == 1;
                    if (dataService is EXULUS_HDxDataService hdxDs)
                    {
                        hdxDs.SetPhaseStrokeMode(modeEnabled);
                    }
                    eventAggregator?.GetEvent<PhaseStrokeModeChangedEvent>().Publish(modeEnabled);
                }
            }
        }
        bool testPatternEnabled;
        public bool TestPatternEnabled
        {
            get { return testPatternEnabled; }
            set
            {
                if (SetProperty(ref testPatternEnabled, value))
                {
                    if (dataService is EXULUS_HDxDataService hdxDs)
                    {
                        hdxDs.SetTestPatternStatus(value);
                    }
                }
            }
        }
        ImageSource testPatternImageSource;
        public ImageSource TestPatternImageSource
        {
            get { return testPatternImageSource; }
            set { SetProperty(ref testPatternImageSource, value); }
        }
        public DelegateCommand PersistCommand { get; }
        bool isPersisting;
        public bool IsPersisting
        {
            get { return isPersisting; }
            set
            {
                // IsNotPersisting is computed from the same field, so it needs its own
                // notification each time IsPersisting is set.
                SetProperty(ref isPersisting, value);
                RaisePropertyChanged(nameof(IsNotPersisting));
            }
        }
        public bool IsNotPersisting
        {
            get { return !isPersisting; }
        }

        public List<DisplayItem> DisplayItems { get; set; } = [];
        DisplayItem selectedDisplay;
        public DisplayItem SelectedDisplay
        {
            get { return selectedDisplay; }
            set
            {
                if (selectedDisplay == value) return;
                if (value == null) return;
                // The selection only changes if the displayer is created on the chosen adapter and
                // monitor, signalled by a return of 0; on any other result, or with no data
                // service, the previous selection is kept and no change is raised.
                if (dataService?.CreateD2DDisplayer(value.AdapterId, value.MonitorId) == 0)
                {
                    SetProperty(ref selectedDisplay, value);
                }
            }
        }

        /// <summary>
        /// Outer bounds for the LK220 temperature window, also exposed to the view through
        /// TempWindowLowerLimitVM and TempWindowUpperLimitVM.
        /// </summary>
        const double TempWindowLowerLimit = -10.0;
        const double TempWindowUpperLimit = 70.0;

        // LK220 related properties
        public List<string> LK220SensorModeItems { get; } = ["Internal", "External"];
        ObservableCollection<DeviceDetail> lk220DeviceItems = [];
        public ObservableCollection<DeviceDetail> LK220DeviceItems
        {
            get { return lk220DeviceItems; }
            set { SetProperty(ref lk220DeviceItems, value); }
        }
        DeviceDetail selectedLK220Device;
        public DeviceDetail SelectedLK220Device
        {
            get { return selectedLK220Device; }
            set
            {
                if (SetProperty(ref selectedLK220Device, value))
                {
                    if (value == null)
                    {
                        // Clearing selection while connected means disconnect
                        if(isLK220Connected)
                        {
                            // The field is written directly rather than through IsLK220Connected,
                            // so that setter doesn't run a second disconnect.
                            isLK220Connected = false;
                            DisconnectLK220();
                            RaisePropertyChanged(nameof(IsLK220Connected));
                        }
                    }
                    else if(isLK220Connected)
                    {
                        // Picking another device while connected connects to the new serial
                        // number; when not connected, the choice is only stored until
                        // IsLK220Connected is set true.
                        ConnectLK220(value.SerialNumber);
                    }
                }
            }
        }
        bool isLK220Connected = false;
        public bool IsLK220Connected
        {
            get { return isLK220Connected; }
            set
            {
                // If the flag was true before, storing false here counts as a change, so the
                // controller is also disconnected.
                if (value && SelectedLK220Device == null)
                {
                    // Don't allow connecting without a device selected
                    if (SetProperty(ref isLK220Connected, false))
                    {
                        DisconnectLK220();
                    }
                    return;
                }
                if (SetProperty(ref isLK220Connected, value))
                {
                    if (value)
                    {
                        ConnectLK220(SelectedLK220Device.SerialNumber);
                    }
                    else
                    {
                        DisconnectLK220();
                    }
                }
            }
        }
        string lk220SelectedSensorModeItem = "Internal";
        public string LK220SelectedSensorModeItem
        {
            get { return lk220SelectedSensorModeItem; }
            set
            {
                if (SetProperty(ref lk220SelectedSensorModeItem, value))
                {
                    try
                    {
                        if (lk220ConnectService?.IsConnected ?? false)
                        {
                            // Only "External" maps to mode 1 and every other string, including
                            // "Internal", sends 0; nothing is sent while disconnected, because
                            // ConnectLK220 reads the mode back after connecting.
                            int sensorMode = value == "External" ? 1 : 0;
                            lk220ConnectService?.SetControlSensorMode(sensorMode);
                        }
                    }
                    catch (Exception)
                    {
                        LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - SetControlSensorMode failed");
                    }
                }
            }
        }
        double lk220TemperatureWindowMin = 10.0;
        public double LK220TemperatureWindowMin
        {
            get { return lk220TemperatureWindowMin; }
            set
            {
                // The minimum is held between -10 and the lower of the current maximum and 70, so
                // the window cannot invert: with max 60, setting 65 stores 60. A changed value is
                // sent to the controller and saved in user settings, while an unchanged clamped
                // value does nothing.
                double clamped = Math.Clamp(value, TempWindowLowerLimit, Math.Min(lk220TemperatureWindowMax, TempWindowUpperLimit));
                if (SetProperty(ref lk220TemperatureWindowMin, clamped))
                {
                    try
                    {
                        lk220ConnectService?.SetTemperatureWindowMin(clamped);
                        Properties.Settings.Default.TemperatureWindowMin = clamped;
                        Properties.Settings.Default.Save();
                    }
                    catch (Exception)
                    {
                        LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - SetTemperatureWindowMin failed");
                    }
                }
            }
        }
        double lk220TemperatureWindowMax = 60.0;
        public double LK220TemperatureWindowMax
        {
            get { return lk220TemperatureWindowMax; }
            set
            {
                // Mirrors the minimum: with min 10, setting 5 stores 10 and setting 80 stores 70.
                double clamped = Math.Clamp(value, Math.Max(lk220TemperatureWindowMin, TempWindowLowerLimit), TempWindowUpperLimit);
                if (SetProperty(ref lk220TemperatureWindowMax, clamped))
                {
                    try
                    {
                        lk220ConnectService?.SetTemperatureWindowMax(clamped);
                        Properties.Settings.Default.TemperatureWindowMax = clamped;
                        Properties.Settings.Default.Save();
                    }
                    catch (Exception)
                    {
                        LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - SetTemperatureWindowMax failed");
                    }
                }
            }
        }
        public double TempWindowLowerLimitVM => TempWindowLowerLimit;
        public double TempWindowUpperLimitVM => TempWindowUpperLimit;

        /// <summary>
        /// With every service left null, the hardware calls in the setters are skipped.
        /// </summary>
        public OptionWindowViewModel() { }

        readonly ILK220ConnectService lk220ConnectService;
        EXULUSDataService dataService;
        IEventAggregator eventAggregator;
        public OptionWindowViewModel(EXULUSDataService ds, IEventAggregator ea, ILK220ConnectService lk220) : this()
        {
            {
                dataService = ds;
                eventAggregator = ea;
                lk220ConnectService = lk220;

                // Values go into the backing fields rather than the properties, so loading the
                // current state doesn't write it straight back to the device.
                if (ds.IsConnected)
                {
                    horizontalFlipOn = ds.GetHorizontalFlip();
                    verticalFlipOn = ds.GetVerticalFlip();
                }
                if (ds.IsConnected && IsHDDevice)
                {
                    if (dataService is EXULUS_HDxDataService hdxDs)
                    {
                        try
                        {
                            bool modeEnabled = hdxDs.GetPhaseStrokeMode();
                            selectedPhaseStrokeIndex = modeEnabled ? 1 : 0;
                            testPatternEnabled = hdxDs.GetTestPatternStatus();
                        }
                        catch (Exception)
                        {
                            LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - GetPhaseStrokeMode from hardware failed");
                        }
                        // The preview is generated even when reading the phase stroke or test
                        // pattern status failed.
                        GenerateDiffractionTestPattern();
                    }
                }
                // Saving runs on a worker thread; IsPersisting brackets it and is reset in finally
                // even when saving throws. For a non-HDx service the command does nothing.
                PersistCommand = new DelegateCommand(async () =>
                {
                    if (dataService is EXULUS_HDxDataService hdxDs)
                    {
                        IsPersisting = true;
                        try
                        {
                            await Task.Run(() =>
                            {
                                return hdxDs.SaveDefaultSetting();
                            });
                        }
                        catch (Exception)
                        {
                            LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - SaveDefaultSetting failed");
                        }
                        finally
                        {
                            IsPersisting = false;
                        }
                    }
                });

                // The last split element is never parsed: with a trailing comma, e.g. "0&1&Mon,"
                // splitting to ["0&1&Mon", ""], only the first entry is read.
                string[] items = ds.GetDisplayMonitors().Split(',');
                for (int i = 0; i < items.Length - 1; i++)
                {
                    string[] fields = items[i].Split('&');
                    // Each entry needs at least three '&'-separated fields with numeric adapter
                    // and monitor ids, e.g. "0&1&Mon" becomes adapter 0, monitor 1, name "Mon";
                    // malformed entries are skipped.
                    if (fields.Length >= 3 && int.TryParse(fields[0], out int adapterId) && int.TryParse(fields[1], out int monitorId))
                    {
                        DisplayItems.Add(new DisplayItem { AdapterId = adapterId, MonitorId = monitorId, Name = fields[2] });
                    }
                }
                var (adapterid, monitorid) = ds.GetD2DDisplayerScreenID();
                // Stays null when the current screen ids match no listed display; it is assigned
                // to the field so the setter doesn't recreate the displayer.
                selectedDisplay = DisplayItems.FirstOrDefault(i => i.AdapterId == adapterid && i.MonitorId == monitorid);
            }

            InitializeLK220();
            // Subscribes only after InitializeLK220 has set up the list and flags that
            // SyncLK220ConnectionState compares against.
            eventAggregator.GetEvent<LK220ConnectionChangedEvent>().Subscribe(SyncLK220ConnectionState);
        }

        void SyncLK220ConnectionState(bool isConnected)
        {
            // Ignores the event for non-HP devices, when there is no service, or when the shown
            // state already matches.
            if (!IsHPDevice || lk220ConnectService == null) return;
            if(isConnected == isLK220Connected) return;

            // The list is rebuilt from a fresh device scan and swapped in as a whole.
            ObservableCollection<DeviceDetail> updatedList = new ObservableCollection<DeviceDetail>(lk220ConnectService.TryListDevice());

            DeviceDetail matched = null;
            if(isConnected)
            {
                string sn = lk220ConnectService.ConnectedSN;
                matched = updatedList.FirstOrDefault(d => d.SerialNumber == sn);
                // A connected serial missing from the scan gets a placeholder LK220 entry so it
                // can still be shown as selected.
                if(matched == null && !string.IsNullOrEmpty(sn))
                {
                    matched = new DeviceDetail(new DeviceInfo { SerialNumber = sn, Product = "LK220" });
                    updatedList.Add(matched);
                }
            }
            else
            {
                // On disconnect the first listed device becomes the selection, or null for an
                // empty list.
                matched = updatedList.FirstOrDefault();
            }

            LK220DeviceItems = updatedList;
            // Fields are written directly and notifications raised afterwards, so the
            // SelectedLK220Device and IsLK220Connected setters don't issue connect or disconnect
            // calls for a state that came from outside.
            selectedLK220Device = matched;
            isLK220Connected = isConnected;
            RaisePropertyChanged(nameof(SelectedLK220Device));
            RaisePropertyChanged(nameof(IsLK220Connected));
        }

        void InitializeLK220()
        {
            if (!IsHPDevice || lk220ConnectService == null) return;
            try
            {
                // Stored window values are loaded into the fields, bypassing the setters, so they
                // aren't clamped, saved again or sent to the controller during load.
                lk220TemperatureWindowMin = Properties.Settings.Default.TemperatureWindowMin;
                lk220TemperatureWindowMax = Properties.Settings.Default.TemperatureWindowMax;
                RefreshLK220DeviceList();
                if (lk220ConnectService.IsConnected)
                {
                    isLK220Connected = true;
                    string connectedSn = lk220ConnectService.ConnectedSN;
                    if (!string.IsNullOrEmpty(connectedSn))
                    {
                        // As in SyncLK220ConnectionState, an unlisted connected serial gets a
                        // placeholder entry.
                        var matched = LK220DeviceItems.FirstOrDefault(d => d.SerialNumber == connectedSn);
                        if (matched == null)
                        {
                            matched = new DeviceDetail(new DeviceInfo { SerialNumber = connectedSn, Product = "LK220" });
                            LK220DeviceItems.Add(matched);
                        }
                        selectedLK220Device = matched;
                    }
                    try
                    {
                        int mode = lk220ConnectService.GetControlSensorMode();
                        // Assigning the field keeps the setter from sending the mode straight
                        // back.
                        lk220SelectedSensorModeItem = mode == 1 ? "External" : "Internal";
                    }
                    catch (Exception)
                    {
                        LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - GetControlSensorMode failed");
                    }
                }
                else
                {
                    isLK220Connected = false;
                    // When disconnected, the first scanned device is preselected without
                    // connecting.
                    selectedLK220Device = LK220DeviceItems.FirstOrDefault();
                }
                // One batch of notifications covers every field set above; an earlier exception
                // skips them and is only logged.
                RaisePropertyChanged(nameof(SelectedLK220Device));
                RaisePropertyChanged(nameof(IsLK220Connected));
                RaisePropertyChanged(nameof(LK220SelectedSensorModeItem));
                RaisePropertyChanged(nameof(LK220TemperatureWindowMin));
                RaisePropertyChanged(nameof(LK220TemperatureWindowMax));
            }
            catch (Exception)
            {
                LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - LK220 [{lk220ConnectService?.ConnectedSN}] initialization failed");
            }
        }

        void RefreshLK220DeviceList()
        {
            // Clears and refills the existing collection in place; with no service, the list ends
            // up empty.
            LK220DeviceItems.Clear();
            foreach (var info in lk220ConnectService?.TryListDevice() ?? [])
            {
                LK220DeviceItems.Add(info);
            }
        }

        void ConnectLK220(string serialNumber)
        {
            if (lk220ConnectService == null) return;
            try
            {
                // After a successful connect, the stored temperature window is pushed to the
                // controller and the sensor mode is read back. Assigning the mode through
                // LK220SelectedSensorModeItem raises the change and, since the service is now
                // connected, resends a changed mode.
                if (lk220ConnectService.Connect(serialNumber))
                {
                    lk220ConnectService.SetTemperatureWindowMin(lk220TemperatureWindowMin);
                    lk220ConnectService.SetTemperatureWindowMax(lk220TemperatureWindowMax);
                    try
                    {
                        int mode = lk220ConnectService.GetControlSensorMode();
                        LK220SelectedSensorModeItem = mode == 1 ? "External" : "Internal";
                    }
                    catch (Exception)
                    {
                        LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - LK220 [{serialNumber}] GetControlSensorMode failed");
                    }
                }
                else
                {
                    // A refused or failed connect resets only the field and raises the change, so
                    // the IsLK220Connected setter doesn't respond with a disconnect.
                    isLK220Connected = false;
                    RaisePropertyChanged(nameof(IsLK220Connected));
                }
            }
            catch (Exception)
            {
                LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - LK220 [{serialNumber}] connect failed");
                isLK220Connected = false;
                RaisePropertyChanged(nameof(IsLK220Connected));
            }
        }

        void DisconnectLK220()
        {
            try
            {
                // Failures are logged and swallowed; callers have already cleared the connected
                // flag.
                lk220ConnectService?.Disconnect();
            }
            catch (Exception)
            {
                LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - LK220 [{lk220ConnectService?.ConnectedSN}] disconnect failed");
            }
        }

        void GenerateDiffractionTestPattern()
        {
            try
            {
                if (dataService == null) return;

                int width = 1920;
                int height = 1200;
                double pixelPitch = 1.0;
                double lambda = 0.5;
                double deviationAngle = 0.1;
                double rotationAngle = 0.0;

                // One byte per pixel, matching the Gray8 format and the stride of width bytes used
                // below; GenerateDiffraction fills the buffer in place.
                byte[] buffer = new byte[width * height];
                dataService.GenerateDiffraction(width, height, pixelPitch, lambda, deviationAngle, rotationAngle, buffer);

                WriteableBitmap bmp = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Gray8, null);
                bmp.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), buffer, width, 0);
                // Freezing makes the bitmap read-only, so it can be used across threads once
                // bound.
                bmp.Freeze();

                TestPatternImageSource = bmp;
            }
            catch (Exception)
            {
                LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"Option - GenerateDiffractionTestPattern failed");
            }
        }
    }
}
