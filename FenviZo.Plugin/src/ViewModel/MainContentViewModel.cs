/*
 * Drives the plugin's main view by tracking the primary device's state and an optional LK220
 * temperature controller, and exposing both as bindable properties. Running LoadCommand subscribes
 * to reconnect and aggregator events and starts a one-second poller. A ConnectDeviceEvent carrying
 * Disconnect tears all of that down again. Each tick checks the primary device, hands LK220
 * temperature reads to a thread-pool worker guarded by an interlocked flag, and publishes the
 * LK220 connection state. A failed tick blocks on DeviceReconnectService, whose preview and
 * completion callbacks move State to NoDevice and back, or report the device as dropped.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Plugin;
using FenviZo.Plugin.Service;
using FenviZo.Shared;
using FenviZo.Shared.Common;
using FenviZo.Shared.Event;
using FenviZo.Shared.Helper;
using FenviZo.Shared.Interfaces;
using FenviZo.Shared.PollingService;
using Thorlabs.PluginInterfaces;
using System.Threading;

namespace FenviZo.Plugin.ViewModel
{
    /// <summary>
    /// Main Control View Model
    /// </summary>
    public class MainContentViewModel : BindableBase
    {
        /// <summary>
        /// Static, so every instance shares one localization service.
        /// </summary>
        private static PluginLocalizationService? localizationService = PluginLocalizationService.GetInstance();

        private ImageService imageService;

        private EXULUSDataService dataService;

        private PluginControler dataController;

        private ILK220ConnectService? lk220Service;

        /// <summary>
        /// Null until LoadCommand runs, which is why ConnectDeviceExecute checks it before
        /// stopping.
        /// </summary>
        private IPollingService pollingService;

        /// <summary>
        /// Static, so all instances share the aggregator passed to the most recent constructor, and
        /// every handler below uses that one.
        /// </summary>
        private static IEventAggregator eventAggregator;

        private string statusString = string.Empty;
        public string StatusString
        {
            get => statusString;
            set
            {
                if (statusString == value) return;
                SetProperty(ref statusString, value);
            }
        }

        private string lk220ConnectedSN = string.Empty;
        public string Lk220ConnectedSN
        {
            get => lk220ConnectedSN;
            set => SetProperty(ref lk220ConnectedSN, value);
        }

        private double lk220ActualTemp;
        public double Lk220ActualTemp
        {
            get => lk220ActualTemp;
            set => SetProperty(ref lk220ActualTemp, value);
        }

        private bool showLK220Temp;
        public bool ShowLK220Temp
        {
            get => showLK220Temp;
            set => SetProperty(ref showLK220Temp, value);
        }

        private bool showLK220Disconnected;
        public bool ShowLK220Disconnected
        {
            get => showLK220Disconnected;
            set => SetProperty(ref showLK220Disconnected, value);
        }

        private DeviceState state;
        public DeviceState State
        {
            get => state;
            set
            {
                // The early return keeps the five dependent notifications below from firing when
                // the value is unchanged, since SetProperty alone only suppresses its own
                // notification.
                if (state == value) return;
                SetProperty(ref state, value);
                RaisePropertyChanged(nameof(this.ShowNormal));
                RaisePropertyChanged(nameof(this.ShowWarning));
                RaisePropertyChanged(nameof(this.ShowError));
                RaisePropertyChanged(nameof(this.ShowNoDevice));
                RaisePropertyChanged(nameof(this.StateKind));
            }
        }

        /// <summary>
        /// Normal and any value not listed map to StateNormal.
        /// </summary>
        public PluginLocalziationKey StateKind => state switch
        {
            DeviceState.Warning => PluginLocalziationKey.StateWarning,
            DeviceState.Error => PluginLocalziationKey.StateError,
            DeviceState.NoDevice => PluginLocalziationKey.StateNoDevice,
            _ => PluginLocalziationKey.StateNormal
        };

        public bool ShowNormal => State == DeviceState.Normal;

        public bool ShowWarning => State == DeviceState.Warning;

        public bool ShowError => State == DeviceState.Error;

        public bool ShowNoDevice => State == DeviceState.NoDevice;

        public ICommand LoadCommand { private set; get; }

        /// <summary>
        /// The controller comes from a plugin created by the container's named entry. The LK220
        /// service is resolved from the container rather than passed in, and imageService.Init runs
        /// after the other services are stored.
        /// </summary>
        public MainContentViewModel(IEventAggregator ea, EXULUSDataService ds, ImageService imgService)
        {
            var entry = ContainerLocator.Container.Resolve<PluginEntry>("EXULUSPluginEntry");
            IPlugin plugin = entry.CreatePlugin();
            this.dataController = plugin.GetControler();

            this.dataService = ds;

            eventAggregator = ea;

            this.LoadCommand = new DelegateCommand(this.OnLoadExecute);

            this.imageService = imgService;

            lk220Service = ContainerLocator.Container.Resolve<ILK220ConnectService>();

            imageService.Init();
        }

        /// <summary>
        /// Nothing is polled until this command runs. The subscriptions made here are removed only
        /// by the Disconnect branch of ConnectDeviceExecute.
        /// </summary>
        private void OnLoadExecute()
        {
            DeviceReconnectService.PreviewReconnect += DeviceReconnectService_PreviewReconnection;
            DeviceReconnectService.Reconnected += DeviceReconnectService_Reconnectioned;
            eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(OnStatusChange);
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(ConnectDeviceExecute);
            pollingService = new PollingService(TimeSpan.FromSeconds(1));
            pollingService.PollingExecuteEvent += PollingExecuteEvent;
            pollingService.Start();
        }
        /// <summary>
        /// A Disconnect status undoes everything OnLoadExecute set up, so later ConnectDeviceEvent
        /// and status messages no longer reach this instance. Any other state only returns the view
        /// to Normal.
        /// </summary>
        private void ConnectDeviceExecute(DeviceStatus status)
        {
            if (status.State == ConnectState.Disconnect)
            {
                if (pollingService != null)
                {
                    pollingService.PollingExecuteEvent -= PollingExecuteEvent;
                    pollingService.Stop();
                }

                if (eventAggregator != null)
                {
                    eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(ConnectDeviceExecute);
                    eventAggregator.GetEvent<UpdateStatusEvent>().Unsubscribe(OnStatusChange);
                }

                DeviceReconnectService.PreviewReconnect -= DeviceReconnectService_PreviewReconnection;
                DeviceReconnectService.Reconnected -= DeviceReconnectService_Reconnectioned;
                this.State = DeviceState.NoDevice;
            }
            else
            {
                this.State = DeviceState.Normal;
            }
        }
        private void OnStatusChange(string status)
        {
            StatusString = status;
        }

        /// <summary>
        /// Ensures at most one PollLK220Temperature runs at a time; it is set by the tick and
        /// cleared in the worker's finally block.
        /// </summary>
        private int lk220PollingFlag; // 0 idle, 1 executing

        private void PollingExecuteEvent(object? sender, PollingExecuteEventArgs e)
        {
            try
            {
                // While the primary device is closed the whole tick is skipped, including the
                // LK220 poll and the publish.
                if (!dataService.IsConnected) return;

                dataService.PollingCheck();

                // --- LK220 poll (only if service present) ---
                if (lk220Service != null && lk220Service.IsConnected)
                {
                    // CompareExchange swaps 0 for 1 and returns the old value, so only a tick that
                    // saw 0 queues a read. If one read takes 2.5 s, the ticks at 1 s and 2 s find
                    // 1 and skip.
                    if (Interlocked.CompareExchange(ref lk220PollingFlag, 1, 0) == 0)
                    {
                        ThreadPool.QueueUserWorkItem(PollLK220Temperature, null);
                    }
                }
                else
                {
                    // ShowLK220Disconnected is set only after a failed temperature read, so
                    // reconnection is tried only for a device that was lost, once per tick until
                    // it succeeds.
                    if (ShowLK220Disconnected)
                    {
                        TryReconnectLK220();
                    }
                    ShowLK220Temp = false;
                }

                // Publish aggregated connection state
                eventAggregator?.GetEvent<LK220ConnectionChangedEvent>().Publish(lk220Service != null && lk220Service.IsConnected);
            }
            catch
            {
                // primary device poll failed -> trigger reconnect
                DeviceReconnectService.Reconnect(() =>
                {
                    // Any exception escaping the try block starts this reconnect, not only one
                    // from PollingCheck. Success needs at least one listed device and
                    // TryOpenDevice returning 0 for the product serial. Wait blocks this tick's
                    // thread until the attempt finishes.
                    string message = string.Empty;
                    if (EXULUSDataService.TryListAllDevices(ref message) > 0 &&
                        dataService.TryOpenDevice(ThorlabsProduct.SerialNo) == 0)
                        return true;
                    return false;
                }, null).Wait();
            }
        }

        private void TryReconnectLK220()
        {
            try
            {
                if (lk220Service == null) return;
                var devices = lk220Service.TryListDevice();
                // Prefers the serial last shown; failing that, it takes the only device when
                // exactly one is listed. With two devices and neither matching, target is null and
                // nothing is connected.
                var target = devices.FirstOrDefault(d => d.SerialNumber == this.Lk220ConnectedSN)
                             ?? (devices.Length == 1 ? devices[0] : null);
                if (target?.SerialNumber != null && lk220Service.Connect(target.SerialNumber))
                {
                    LogHelper.Info($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"LK220 [{target.SerialNumber}] - Reconnected");
                    // After connecting, each window bound is read and written straight back to the
                    // device before the disconnected flag clears.
                    double min = lk220Service.GetTemperatureWindowMin();
                    lk220Service.SetTemperatureWindowMin(min);
                    double max = lk220Service.GetTemperatureWindowMax();
                    lk220Service.SetTemperatureWindowMax(max);
                    ShowLK220Disconnected = false;
                }
            }
            catch
            {
                // ShowLK220Disconnected stays true on failure, so the next tick tries again.
                LogHelper.Warn($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"LK220 [{lk220Service?.ConnectedSN}] - Reconnect attempt failed");
            }
        }

        /// <summary>
        /// Runs before a reconnect attempt: the device is closed first, and the view shows NoDevice
        /// while attempts are made.
        /// </summary>
        private void DeviceReconnectService_PreviewReconnection(PreviewReconnectionEventParam eventParam)
        {
            LogHelper.Error($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"{ThorlabsProduct.SerialNo}  connect lost! Try to reconnect......");
            dataService.TryCloseDevice();
            this.State = DeviceState.NoDevice;
        }

        private void DeviceReconnectService_Reconnectioned(ReconnectionedEventParam eventParam)
        {
            if (eventParam.IsSuccessful)
            {
                LogHelper.Info($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"{ThorlabsProduct.SerialNo}  reconnect successfully!");
                this.State = DeviceState.Normal;
            }
            else
            {
                // On failure the controller is disconnected, and the host is told the device
                // dropped unless the plugin runs stand-alone.
                this.dataController.Disconnect();
                if (!EXULUSPluginEntry.IsStandAlone)
                {
                    dataController?.DeviceDropped(ThorlabsProduct.SerialNo);
                }
            }
        }

        private void PollLK220Temperature(object? state)
        {
            try
            {
                // The three device reads happen on the pool thread, and only property updates go
                // through the dispatcher. Invoke waits for those updates, so the flag is released
                // only after the UI reflects this read.
                double temp = lk220Service.GetActualTemp();
                double min = lk220Service.GetTemperatureWindowMin();
                double max = lk220Service.GetTemperatureWindowMax();
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    ShowLK220Disconnected = false;
                    Lk220ActualTemp = temp;
                    Lk220ConnectedSN = lk220Service.ConnectedSN ?? string.Empty;
                    ShowLK220Temp = true;
                    // Out of window only lifts Normal to Warning, and back in window only drops
                    // Warning to Normal, leaving Error and NoDevice alone. With min 20 and max 30,
                    // a reading of 31.2 gives Warning, and a later 25 gives Normal.
                    if (temp < min || temp > max)
                    {
                        if (State == DeviceState.Normal)
                            State = DeviceState.Warning;
                    }
                    else
                    {
                        if (State == DeviceState.Warning)
                            State = DeviceState.Normal;
                    }
                });
            }
            catch
            {
                LogHelper.Warn($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", $"LK220 [{lk220Service?.ConnectedSN}] - Temperature poll failed.");
                // Disconnect errors are swallowed so the UI update and flag release still happen.
                try { lk220Service?.Disconnect(); } catch { }
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowLK220Temp = false;
                    // Checking the flag first shows the message box once per loss rather than on
                    // every failed read. The set flag also lets later ticks reach
                    // TryReconnectLK220 once the service reports not connected.
                    if (!ShowLK220Disconnected)
                    {
                        ShowLK220Disconnected = true;
                        MessageBox.Show(Application.Current.MainWindow,
                                        localizationService.GetLocalizationString(PluginLocalziationKey.LK220Disconnected),
                                        ThorlabsProduct.ProductName,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                }));
            }
            finally
            {
                // Released even after a failure, so the next tick can queue another read.
                Interlocked.Exchange(ref lk220PollingFlag, 0);
            }
        }

        /// <summary>
        /// Same test as the reconnect delegate in PollingExecuteEvent: returns true only when at
        /// least one device is listed and opening the product serial returns 0.
        /// </summary>
        private bool TryReopenDevice()
        {
            string message = string.Empty;
            if (EXULUSDataService.TryListAllDevices(ref message) > 0 &&
                dataService.TryOpenDevice(ThorlabsProduct.SerialNo) == 0)
                return true;
            return false;
        }
    }
}
