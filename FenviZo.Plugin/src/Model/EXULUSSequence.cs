/*
 * Runs an ordered list of image steps, each shown for its own duration, and keeps the bindable
 * state a UI uses to enable or disable its controls. Add, Remove, Clean, AddSequence and Init edit
 * the item list, and every list change refreshes the shared sequence names in NameService. Start
 * runs SequenceTask on a worker task. That worker and Stop coordinate through lockObject with
 * Monitor.Wait and Pulse, and the worker can also block on pauseEvent. Stop can be triggered by
 * the worker itself, by a device disconnect or by a reconnect preview, and it must release a pause
 * before it takes the lock.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Documents;
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Service;
using FenviZo.Shared;
using FenviZo.Shared.Common;
using FenviZo.Shared.Event;
using FenviZo.Shared.Helper;
namespace FenviZo.Plugin.Model
{
    public class EXULUSSequence : BindableBase
    {
        /// <summary>
        /// Used only by the worker to push each step's pixels to the device.
        /// </summary>
        private EXULUSDataService dataService;

        /// <summary>
        /// Receives the selected item's image whenever a user selects it outside a run, and
        /// supplies the image that Add captures.
        /// </summary>
        private ImageService imageService;

        /// <summary>
        /// Static, so every instance shares the aggregator passed to the most recently constructed
        /// instance.
        /// </summary>
        private static IEventAggregator eventAggregator;

        /// <summary>
        /// Caps the list at 50 items. Add reuses this value as the default Duration of a new item.
        /// </summary>
        private const int MaxSize = 50;

        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Starts unsignalled. The worker blocks on it after a step while IsPause is true, and
        /// Continue signals it.
        /// </summary>
        private AutoResetEvent pauseEvent = new AutoResetEvent(initialState: false);

        private ObservableCollection<SequenceItem> items = new ObservableCollection<SequenceItem>();
        public ObservableCollection<SequenceItem> Items => items;

        private SequenceItem selectedItem;
        public SequenceItem SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                SetProperty(ref selectedItem, value);
                // While a run is active the worker sets SelectedItem on every step, so this check
                // stops each step from being reloaded into the image service.
                if (value != null && !IsRunning)
                {
                    imageService.UpdateOriginalImageData(value.Data);
                    imageService.CurrentImageName = value.Name;
                }
                RaisePropertyChanged(nameof(IsClearEnable));
            }
        }

        private ushort seqMode = 0;
        public ushort SeqMode
        {
            get
            {
                return seqMode;
            }

            set
            {
                // Inside this check SetProperty only assigns changed values. The two derived flags
                // below are raised on every set, even when the value is unchanged.
                if (seqMode != value)
                {
                    SetProperty(ref seqMode, value);
                }
                RaisePropertyChanged(nameof(IsCycleMode));
                RaisePropertyChanged(nameof(ShowNumUpDown));
            }
        }

        /// <summary>
        /// Mode 1 is counted cycling. Any other value makes SequenceTask loop until it is
        /// cancelled, because the pass counter only advances in this mode.
        /// </summary>
        public bool IsCycleMode => seqMode == 1;

        private uint cycleNumber = 1;

        public uint CycleNumber
        {
            get
            {
                return cycleNumber;
            }

            set
            {
                if (cycleNumber != value)
                {
                    SetProperty(ref cycleNumber, value);
                }
            }
        }

        private bool isRunning;
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }

            set
            {
                // Raises every flag that depends on IsRunning, so buttons bound to them update
                // together when a run starts or stops.
                if (isRunning != value)
                {
                    SetProperty(ref isRunning, value);
                    RaisePropertyChanged(nameof(ShowCount));
                    RaisePropertyChanged(nameof(IsClearEnable));
                    RaisePropertyChanged(nameof(IsLoadEnable));
                    RaisePropertyChanged(nameof(IsAddEnable));
                    RaisePropertyChanged(nameof(ShowNumUpDown));
                    RaisePropertyChanged(nameof(IsStartEnable));
                }
            }
        }

        private bool isPause;
        public bool IsPause
        {
            get
            {
                return isPause;
            }

            set
            {
                SetProperty(ref isPause, value);
            }
        }

        private bool isNormal;
        public bool IsNormal
        {
            get
            {
                return isNormal;
            }

            set
            {
                SetProperty(ref isNormal, value);
                RaisePropertyChanged(nameof(IsLoadEnable));
            }
        }

        public bool IsLoadEnable => !IsRunning && isNormal;

        public bool IsClearEnable => !IsRunning && SelectedItem != null;

        public bool IsAddEnable => !IsRunning && items.Count < MaxSize;

        public bool IsStartEnable => !IsRunning && items.Count > 0;

        public int NormalMinduration { get; set; } = 1;

        public int AbnormalMinduration { get; set; } = 5;

        /// <summary>
        /// Starts each run at CycleNumber and drops by one per completed pass in cycle mode. For
        /// example, CycleNumber 3 goes 3, 2, 1, 0.
        /// </summary>
        private uint countDownCycle;

        public uint CountDownCycle
        {
            get
            {
                return countDownCycle;
            }

            set
            {
                SetProperty(ref countDownCycle, value);
            }
        }

        public bool ShowCount => IsCycleMode && IsRunning;

        public bool ShowNumUpDown => (!ShowCount) && IsCycleMode;

        /// <summary>
        /// Guards step timing. Monitor.Wait on it both delays a step and lets Stop's Pulse end that
        /// delay early.
        /// </summary>
        private readonly object lockObject = new object();

        public bool IsNotMaxSteps => Items.Count < MaxSize;

        public bool IsNotMinSteps => Items.Count > 0;

        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public EXULUSSequence(IEventAggregator ea, EXULUSDataService ds, ImageService service)
        {
            eventAggregator = ea;
            dataService = ds;
            imageService = service;
            IsRunning = false;

            // Must be subscribed before any item is added, or added items would not get their Name
            // watcher.
            items.CollectionChanged += items_CollectionChanged;
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(ConnectDeviceExecute);
            DeviceReconnectService.PreviewReconnect += DeviceReconnectService_PreviewReconnection;
        }

        /// <summary>
        /// 处理设备连接改变事件
        /// </summary>
        private void ConnectDeviceExecute(DeviceStatus status)
        {
            // After a disconnect this instance stops tracking list changes, connection events and
            // reconnect previews, and it does not subscribe to them again here.
            if (status.State == ConnectState.Disconnect)
            {
                items.CollectionChanged -= items_CollectionChanged;
                eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(ConnectDeviceExecute);
                DeviceReconnectService.PreviewReconnect -= DeviceReconnectService_PreviewReconnection;
                if (IsRunning)
                {
                    Stop();
                }
            }
        }

        private void DeviceReconnectService_PreviewReconnection(PreviewReconnectionEventParam eventParam)
        {
            if (IsRunning)
            {
                Stop();
            }
        }

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt on every change, including Clear, so NameService always sees the current
            // name list for its uniqueness checks.
            NameService.SequenceNames = items.Select(i => i.Name).ToList();

            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems.Cast<SequenceItem>())
                {
                    newItem.PropertyChanged += Item_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems.Cast<SequenceItem>())
                {
                    oldItem.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A renamed step is replaced by whatever name NameService reports as available, and
            // that name is also shown as the current image name.
            if (e.PropertyName == "Name")
            {
                if (sender is SequenceItem item && item != null)
                {
                    item.Name = NameService.GetAvailableName(item.Name, NameType.Sequence);
                    imageService.CurrentImageName = item.Name;
                }
            }
            NameService.SequenceNames = items.Select(i => i.Name).ToList();
        }

        public void Init()
        {
            // Writes the fields directly, so the setters' side effects do not run. The change
            // notifications are raised by hand instead.
            seqMode = 0;
            cycleNumber = 1;
            RaisePropertyChanged(nameof(SeqMode));
            RaisePropertyChanged(nameof(CycleNumber));
            RaisePropertyChanged(nameof(IsCycleMode));
            Items.Clear();
        }

        public void Add(ImageData data = null)
        {
            // Checked before dispatching, but the insertion itself runs later on the UI thread.
            if (items.Count >= MaxSize)
            {
                return;
            }

            // Queued onto the UI dispatcher because the ObservableCollection is bound to the UI.
            // Add therefore returns before the item exists.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (selectedItem != null)
                {
                    int selectedIndex = items.IndexOf(selectedItem);

                    // Shifts the indices of the items after the selection up by one. For example,
                    // with items 0,1,2 and item 0 selected, the old items 1 and 2 become 2 and 3,
                    // and the new item takes index 1.
                    for (int i = selectedIndex + 1; i < items.Count; i++)
                    {
                        items[i].Index = i + 1;
                    }
                    var newItem = new SequenceItem()
                    {
                        Index = selectedIndex + 1,
                        Name = NameService.GetAvailableName(imageService.CurrentImageName, NameType.Sequence),
                        Duration = MaxSize,
                        Data = data ?? imageService.ConvertToBgra32(),
                    };
                    items.Insert(selectedIndex + 1, newItem);
                    SelectedItem = newItem;
                }
                else
                {
                    int count = items.Count;

                    var newItem = new SequenceItem()
                    {
                        Index = count,
                        Name = NameService.GetAvailableName(imageService.CurrentImageName, NameType.Sequence),
                        Duration = MaxSize,
                        Data = data ?? imageService.ConvertToBgra32(),
                    };
                    items.Add(newItem);
                    SelectedItem = newItem;
                }
                UpdateAddDeleteStatus();
            });
        }

        public void UpdateLoadSequence()
        {
            SelectedItem = items.LastOrDefault();
        }

        public void Remove(bool updateSelectedItem)
        {
            if (items.Count == 0)
            {
                return;
            }

            // Cleared first so the image service is not loaded from an item that is about to be
            // removed.
            SelectedItem = null;
            SequenceItem neighbor = null;
            if (items.Any(i => i.IsFocused))
            {
                foreach (var item in items.ToList())
                {
                    if (item.IsFocused)
                    {
                        int index = items.IndexOf(item);
                        items.Remove(item);

                        // Picks the item that slid into the removed position, or the new last item
                        // when the end was removed. For example, removing index 2 of 3 picks index
                        // 1. With several focused items, the neighbor of the last one removed
                        // wins.
                        neighbor = index < items.Count ? items[index] : items.LastOrDefault();
                    }
                }
                // Renumbers from zero after the removals, so the indices match list positions.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Index = i;
                }

                if (updateSelectedItem && items.Count > 0)
                {
                    SelectedItem = neighbor;
                }
            }
            UpdateAddDeleteStatus();
        }

        public void Clean()
        {
            if (items.Count > 0)
            {
                items.Clear();
            }
            UpdateAddDeleteStatus();
        }

        private void SequenceTask(CancellationToken ct)
        {
            try
            {
                // Runs on the worker thread, and the property changes it makes there raise
                // notifications from that thread.
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.SequenceIsRunning));
                int count = 0;
                CountDownCycle = CycleNumber;
                // Counts completed passes. Outside cycle mode count stays at 0, so the loop ends
                // only through cancellation.
                while (count < CycleNumber)
                {
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }

                    if (SelectedItem != null)
                    {
                        SelectedItem.IsSelected = false;
                    }

                    foreach (var item in Items)
                    {
                        // The lock is held for a whole step. Monitor.Wait releases it while
                        // waiting, which lets Stop acquire it and Pulse to cut the wait short.
                        lock (lockObject)
                        {
                            // This break leaves only the foreach. The check after the foreach then
                            // leaves the outer loop.
                            if (ct.IsCancellationRequested)
                            {
                                break;
                            }

                            item.IsSelected = true;
                            SelectedItem = item;
                            // The stride is the width times 4 bytes per pixel. For example, XSize
                            // 1920 gives 7680.
                            dataService.DisplayImage(item.Data.MultiChannelsData, item.Data.XSize, item.Data.YSize, item.Data.XSize * 4);

                            if (item.Duration < int.MaxValue)
                            {
                                // Returns after Duration milliseconds or as soon as Stop or Start
                                // pulses the lock, whichever comes first.
                                Monitor.Wait(lockObject, TimeSpan.FromMilliseconds(item.Duration));
                                // A pause only takes effect once the current step's wait ends. The
                                // worker then blocks while still holding lockObject until Continue
                                // signals pauseEvent.
                                if (isPause)
                                {
                                    pauseEvent.WaitOne();
                                }
                            }
                            else
                            {
                                int duration = item.Duration;
                                for (; duration > int.MaxValue; duration -= int.MaxValue)
                                {
                                    if (ct.IsCancellationRequested)
                                    {
                                        item.IsSelected = false;
                                        break;
                                    }
                                    Monitor.Wait(lockObject, TimeSpan.FromMilliseconds(int.MaxValue));
                                    if (isPause)
                                    {
                                        pauseEvent.WaitOne();
                                    }
                                }

                                if (ct.IsCancellationRequested)
                                {
                                    item.IsSelected = false;
                                    break;
                                }
                                Monitor.Wait(lockObject, TimeSpan.FromMilliseconds(duration));
                                if (isPause)
                                {
                                    pauseEvent.WaitOne();
                                }
                            }
                            item.IsSelected = false;
                            // Wakes any thread that is waiting on lockObject before the lock is
                            // released for the next step.
                            Monitor.Pulse(lockObject);
                        }
                    }

                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }
                    if (IsCycleMode)
                    {
                        count++;
                        CountDownCycle--;
                    }
                }
                // A natural end of the run stops it here. A cancelled run was already stopped by
                // whoever cancelled it.
                if (!ct.IsCancellationRequested)
                {
                    Stop();
                }
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.SequenceStopped));
            }
            catch (Exception ex)
            {
                // The original exception is wrapped with only its message kept. It surfaces to the
                // caller at the await in Start.
                throw new Exception("software sequence run failed : " + ex.Message);
            }
        }

        public async Task Start()
        {
            // Checking IsRunning under the lock keeps two callers from creating two token sources,
            // although IsRunning only becomes true after the task starts.
            lock (lockObject)
            {
                if (IsRunning || Items.Count == 0)
                {
                    return;
                }

                tokenSource = new CancellationTokenSource();
                Monitor.Pulse(lockObject);
            }

            eventAggregator?.GetEvent<UpdateSequenceStateEvent>().Publish(true);

            // Captured locally because a later Start can replace tokenSource, and this call must
            // dispose the source it created.
            var source = tokenSource;
            var ct = source.Token;
            Task task = new Task(() => SequenceTask(ct));
            task.Start();

            IsRunning = true;

            await task;

            // Usually already cancelled by the Stop inside SequenceTask, and Stop returns early
            // once IsRunning is false, so a second call does nothing.
            if (!ct.IsCancellationRequested)
            {
                Stop();
            }

            source.Dispose();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            try
            {
                eventAggregator?.GetEvent<UpdateSequenceStateEvent>().Publish(false);
                // Must come before the lock, because a paused worker holds lockObject while
                // blocked on pauseEvent. Taking the lock first would wait forever.
                Continue();

                lock (lockObject)
                {
                    // Cancel and the IsRunning change happen under the lock, so the worker sees
                    // cancellation at its next check, which the Pulse below brings forward.
                    tokenSource.Cancel();
                    IsRunning = false;
                    Reset();

                    Monitor.Pulse(lockObject);
                }
            }
            catch (Exception)
            {
                // The log file name is built from the product description and serial number.
                LogHelper.Error(ThorlabsProduct.ProductDescription + "-" + ThorlabsProduct.SerialNo + ".txt", "Sequence Stop failed");
            }
        }

        public void Pause()
        {
            if (!IsRunning)
            {
                return;
            }

            try
            {
                IsPause = true;
                // Resets the event so the worker's next WaitOne blocks. Pause does not interrupt
                // the step that is currently showing.
                pauseEvent.Reset();
            }
            catch (Exception)
            {
                LogHelper.Error(ThorlabsProduct.ProductDescription + "-" + ThorlabsProduct.SerialNo + ".txt", "Sequence Pause failed");
            }

        }

        public void Continue()
        {
            if (!IsPause)
            {
                return;
            }

            IsPause = false;
            // Releases a worker blocked after a step. The event is auto-reset, so the next pause
            // blocks again.
            pauseEvent.Set();
        }

        public void ApplyToAll()
        {
            if (SelectedItem != null)
            {
                foreach (var item in Items)
                {
                    // Copies the selected item's duration to every item, including the selected
                    // one.
                    item.Duration = SelectedItem.Duration;
                }
            }
        }

        public void AddSequence(List<SequenceItem> list)
        {
            // Replaces the whole list. It neither selects an item nor raises the enable flags, so
            // UpdateLoadSequence and UpdateAddDeleteStatus are separate calls.
            Items.Clear();
            Items.AddRange(list);
        }

        public void Reset()
        {
            // Clears the highlight that the worker left on the last shown step.
            if (SelectedItem != null)
            {
                SelectedItem.IsSelected = false;
            }
            UpdateAddDeleteStatus();
        }

        /// <summary>
        /// The count-based flags are computed properties, so they must be raised by hand after any
        /// change to the list.
        /// </summary>
        public void UpdateAddDeleteStatus()
        {
            RaisePropertyChanged(nameof(IsNotMaxSteps));
            RaisePropertyChanged(nameof(IsNotMinSteps));
            RaisePropertyChanged(nameof(IsClearEnable));
            RaisePropertyChanged(nameof(IsAddEnable));
            RaisePropertyChanged(nameof(IsStartEnable));
        }

        public void UpdateItemsIndex()
        {
            // Renumbers from zero, the same as Remove does after deleting items.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Index = i;
            }
        }
    }
}
