/*
 * Keeps a bindable list of connected devices for a single-device picker and asks for an automatic
 * connect when exactly one device is present. The constructor fills the list once from
 * ICommonServices and preselects the first entry. StartPolling then runs a background loop that
 * queries the service every second and hands each result to the UI thread, where SyncDeviceList
 * merges it by serial number. The loop and the picker share _hasSeenMultipleDevices: once two or
 * more devices appear in a session, auto-select stays off until StartPolling starts a new session.
 * On auto-select the loop stops itself before raising AutoConnectRequested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Mvvm;
using FenviZo.Shared.Common;
using FenviZo.Shared.Interfaces;

namespace FenviZo.Shell.ViewModel
{
    public class SelectSingleDeviceWindowViewModel : BindableBase
    {
        ICommonServices commonServices;
        /// <summary>
        /// Non-null only while a loop runs. StartPolling uses it to avoid a second loop, and
        /// StopPolling swaps it out so only one caller cancels and disposes it.
        /// </summary>
        private CancellationTokenSource _pollingCts; //polling cancellation
        /// <summary>
        /// Marks whether multiple devices have been seen from at least one get device list, this will help on reconnect situation.
        /// </summary>
        private bool _hasSeenMultipleDevices;
        /// <summary>
        /// Raised on the UI thread, after the loop has set SelectItem to the single device and
        /// stopped polling.
        /// </summary>
        public event EventHandler AutoConnectRequested;
        private DeviceDetail selectitem = null;

        public DeviceDetail SelectItem
        {
            get => selectitem;
            set
            {
                // SerialNumber and ButtonEnable are computed from the selection and have no fields
                // of their own, so their change is raised here by hand.
                SetProperty(ref selectitem, value);
                RaisePropertyChanged("SerialNumber");
                RaisePropertyChanged("ButtonEnable");
            }


        }
        public bool ButtonEnable 
        { 
            get
            {
                // True only when the list is non-empty and something is selected. The collection
                // does not notify this property, so code that changes the list must raise it.
                return DeviceDetailList.Count > 0 && SelectItem != null;
            }
        }
        public string SerialNumber 
        {
            get
            {
                if(SelectItem != null)
                {
                    return SelectItem.SerialNumber;
                }
                return String.Empty;
            }
        }

        private ObservableCollection<DeviceDetail> deviceDetailList = null;
        public ObservableCollection<DeviceDetail> DeviceDetailList
        {
            get => deviceDetailList;
            set => SetProperty(ref deviceDetailList, value);
        }

        public SelectSingleDeviceWindowViewModel(Shared.Interfaces.ICommonServices common)
        {
            commonServices = common;
            deviceDetailList = new ObservableCollection<DeviceDetail>();
            // Initial one-time load
            var initial = commonServices.GetAllDevicesDetailList();
            SyncDeviceList(initial);

            // Seeds the flag from the first load. StartPolling clears it again before its loop
            // begins.
            if (initial.Count >= 2)
            {
                _hasSeenMultipleDevices = true;
            }

            RaisePropertyChanged(nameof(ButtonEnable));

            // Preselects the first device so the button is usable at once. With an empty list,
            // SelectItem stays null and ButtonEnable stays false.
            if (deviceDetailList.Count != 0 && SelectItem == null)
            {
                SelectItem = DeviceDetailList.First();
            }

        }

        /// <summary>
        /// Merges source into the bound collection in place instead of replacing it, so the view
        /// keeps its items. Serial numbers are the identity, and entries already present stay as
        /// the old objects. It must run on the UI thread; the polling loop calls it inside
        /// Dispatcher.Invoke.
        /// </summary>
        private void SyncDeviceList(List<DeviceDetail> source)
        {
            var sourceSet = new HashSet<string>(source.Select(d => d.SerialNumber));

            // Remove items no longer present
            for (int i = deviceDetailList.Count - 1; i >= 0; i--)
            {
                if (!sourceSet.Contains(deviceDetailList[i].SerialNumber))
                    deviceDetailList.RemoveAt(i);
            }

            // Add new items
            var existing = new HashSet<string>(deviceDetailList.Select(d => d.SerialNumber));
            for (int i = 0; i < source.Count; i++)
            {
                if (!existing.Contains(source[i].SerialNumber))
                {
                    // Example: the list is [A, C] and the source is [A, B, C]. A and C stay. B has
                    // index 1, which is below Count 2, so it is inserted, giving [A, B, C]. An
                    // index at or past Count appends instead.
                    if (i >= deviceDetailList.Count)
                        deviceDetailList.Add(source[i]);
                    else
                        deviceDetailList.Insert(i, source[i]);
                }
            }
        }



        public void StartPolling()
        {
            // Repeated calls start only one loop.
            if (_pollingCts != null) return;
            // Clears the flag so that a new session can auto-select even if an earlier session saw
            // several devices.
            _hasSeenMultipleDevices = false;
            _pollingCts = new CancellationTokenSource();
            var token = _pollingCts.Token;

            // LongRunning gives the loop its own thread, since it blocks in Thread.Sleep for its
            // whole life. If the token is already cancelled, the task never starts.
            Task.Factory.StartNew(() => PollingLoop(token),
                token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }
        
        public void StopPolling()
        {
            try
            {
                // Exchange takes the source and nulls the field in one step. A later StartPolling
                // can then begin afresh, and a second StopPolling finds null and does nothing.
                var cts = Interlocked.Exchange(ref _pollingCts, null);
                if (cts != null)
                {
                    if (!cts.IsCancellationRequested)
                        cts.Cancel();
                    cts.Dispose();
                }
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Runs on the background thread. Every second it reads the device list and updates the
        /// flag off the UI thread, then passes the list to the UI thread. Cancellation is checked
        /// before the sleep, after it and inside the dispatcher callback, because StopPolling can
        /// happen at any of those points.
        /// </summary>
        private void PollingLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    Thread.Sleep(1000);

                    if (token.IsCancellationRequested) break;
                    List<DeviceDetail> devices = commonServices.GetAllDevicesDetailList();

                    if (devices.Count >= 2)
                    {
                        _hasSeenMultipleDevices = true;
                    }

                    // Only auto-select when there's exactly one device AND we haven't
                    // previously seen multiple devices (i.e., the user isn't still browsing)
                    bool shouldAutoSelect = devices.Count == 1 && !_hasSeenMultipleDevices;
                    // Example: a session sees [A, B] and later only [A]. The flag is already set,
                    // so autoTarget stays null and the user picks. A session that only ever sees
                    // [A] selects A on its first tick.
                    DeviceDetail autoTarget = shouldAutoSelect ? devices[0] : null;

                    // Invoke blocks this thread until the merge is done, so the next sleep starts
                    // only after the UI is updated.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (token.IsCancellationRequested)
                            return;

                        try
                        {
                            SyncDeviceList(devices);
                            RaisePropertyChanged(nameof(ButtonEnable));

                            if (autoTarget != null)
                            {
                                SelectItem = autoTarget;
                                RaisePropertyChanged(nameof(SerialNumber));
                                // Polling stops before the event fires, so no further tick changes
                                // the list while the handler runs.
                                StopPolling();
                                AutoConnectRequested?.Invoke(this, EventArgs.Empty);
                            }
                        }
                        catch (Exception)
                        {
                            // The dialog's been closed unexpectedly. Just stop polling.
                        }
                    });
                }
                catch (OperationCanceledException) 
                { 
                    // Reached when ThrowIfCancellationRequested sees a token that StopPolling has
                    // cancelled.
                    break; 
                }   
                catch (Exception)
                {
                    //Intentionally swallowed, let's just keep going. 
                }
                
            }
        }
    }
}
