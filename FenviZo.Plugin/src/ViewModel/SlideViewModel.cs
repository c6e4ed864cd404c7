/*
 * Backs a slide panel with two image lists: an ordered sequence held in a container-resolved
 * EXULUSSequence, and up to 50 overlapping images kept in OverlappingItems. Commands either
 * forward to the sequence or edit the overlapping list, and each overlapping add, non-empty remove
 * and clear ends in UpdateAfterItemsChanged, so indexes stay 0-based and the enable flags refresh.
 * Selecting an overlapping item pushes its pixels and name into the shared ImageService. The
 * Overlap command sums all items into one image that AddToSeq can append to the sequence.
 * Event-aggregator subscriptions keep running state, expander state and screen-sized image data in
 * step with the rest of the plugin.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using FenviZo.Plugin.EventHandler;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Service;
using FenviZo.Shared;
using FenviZo.Shared.Event;
using FenviZo.Shared.Helper;
using Point = System.Drawing.Point;

namespace FenviZo.Plugin.ViewModel
{
    public class SlideViewModel : BindableBase
    {
        private ImageService imageService;
        private readonly IEventAggregator eventAggregator;
        private RibbonContentEventHandler ribbonContentEventHandler;

        /// <summary>
        /// Mirrors the expander state from UpdateExpanderStateEvent; when true, removing an
        /// overlapping item leaves nothing selected instead of moving the selection to a neighbour.
        /// </summary>
        private bool isExpanded = false;

        /// <summary>
        /// Resolved from the Prism container and initialized in the constructor; every sequence
        /// command forwards to it.
        /// </summary>
        private EXULUSSequence sequence;
        public EXULUSSequence Sequence => sequence;

        /// <summary>
        /// The drag and drop endpoints are set by the view and read only when the matching
        /// drag-finish command runs.
        /// </summary>
        private object currentSequenceDragItem;
        public object CurrentSequenceDragItem
        {
            get => currentSequenceDragItem;
            set => SetProperty(ref currentSequenceDragItem, value);
        }


        private object targetSequenceDropItem;
        public object TargetSequenceDropItem
        {
            get => targetSequenceDropItem;
            set => SetProperty(ref targetSequenceDropItem, value);
        }

        private ItemModel selectedOverlappingItem;
        public ItemModel SelectedOverlappingItem
        {
            get => selectedOverlappingItem;
            // A non-null selection loads the item's image data and name into ImageService, while
            // null leaves the service's current image as it is; IsClearEnable is raised in both
            // cases because it depends on the selection.
            set
            {
                SetProperty(ref selectedOverlappingItem, value);

                if (value != null)
                {
                    imageService.UpdateOriginalImageData(value.Data);
                    imageService.CurrentImageName = value.Name;
                }

                RaisePropertyChanged(nameof(IsClearEnable));
            }
        }

        private object currentOverlappingDragItem;
        public object CurrentOverlappingDragItem
        {
            get => currentOverlappingDragItem;
            set => SetProperty(ref currentOverlappingDragItem, value);
        }


        private object targetOverlappingDropItem;
        public object TargetOverlappingDropItem
        {
            get => targetOverlappingDropItem;
            set => SetProperty(ref targetOverlappingDropItem, value);
        }

        /// <summary>
        /// Holds the last result of OnOverlapExecute, which resets it to null first, so a run with
        /// no items leaves it null.
        /// </summary>
        private ImageData overlappedData;
        public ImageData OverlappedData
        {
            get => overlappedData;
            set => SetProperty(ref overlappedData, value);
        }

        public ObservableCollection<ItemModel> OverlappingItems { get; } = new ObservableCollection<ItemModel>();

        private bool isSequenceRunning;

        /// <summary>
        /// Caps the overlapping list at 50 items for the add control's enabled state.
        /// </summary>
        public bool IsAddEnable => OverlappingItems.Count < 50;
        /// <summary>
        /// Clearing needs both at least one item and a selection.
        /// </summary>
        public bool IsClearEnable => OverlappingItems.Count > 0 && SelectedOverlappingItem != null;
        public bool IsAddToSeqEnable => OverlappingItems.Count > 0;
        /// <summary>
        /// Updated from UpdateSequenceStateEvent, whose handler is delivered on the UI thread.
        /// </summary>
        public bool IsSequenceRunning {
            get => isSequenceRunning;
            set => SetProperty(ref isSequenceRunning, value);
        }
        

        public ICommand SequenceDragFinishCommand { get; }
        public ICommand OverlappingDragFinishCommand { get; }

        #region Sequence
        public ICommand AddSeqItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once AddSeqItem command is invoked
        /// </summary>
        private void OnAddSeqItemExecute()
        {
            sequence.Add();
        }

        public ICommand RemoveSeqItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once RemoveSeqItem command is invoked
        /// </summary>
        private void OnRemoveSeqItemExecute()
        {
            // Passes true only while the expander is collapsed.
            sequence.Remove(!this.isExpanded);
        }

        public ICommand ClearSeqItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once ClearSeqItem command is invoked
        /// </summary>
        private void OnClearSeqItemExecute()
        {
            sequence.Clean();
        }

        public ICommand StartSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once StartSeq command is invoked
        /// </summary>
        private async void OnStartSeqExecute()
        {
            await StartSeqAsync();
        }

        public ICommand PauseSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once PauseSeq command is invoked
        /// </summary>
        private void OnPauseSeqExecute()
        {
            sequence.Pause();
        }

        public ICommand ContinueSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once ContinueSeq command is invoked
        /// </summary>
        private void OnContinueSeqExecute()
        {
            sequence.Continue();
        }

        public ICommand StopSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once StopSeq command is invoked
        /// </summary>
        private void OnStopSeqExecute()
        {
            sequence.Stop();

        }

        public ICommand ApplyToAllSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once ApplyToAllSeq command is invoked
        /// </summary>
        private void OnApplyToAllSeqExecute()
        {
            sequence.ApplyToAll();
        }

        private async Task StartSeqAsync()
        {
            await sequence.Start();
        }
        #endregion


        #region Overlapping
        public ICommand AddOlItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once AddOlItem command is invoked
        /// </summary>
        private void OnAddOlItemExecute()
        {
            // With a selection the new item goes directly after it; otherwise it is appended.
            if (SelectedOverlappingItem != null)
            {
                int selectedIndex = OverlappingItems.IndexOf(SelectedOverlappingItem);

                // Shifts the Index of each later item up by one ahead of the insert. Example: with
                // four items and the second (index 1) selected, the items at 2 and 3 get 3 and 4
                // and the new item takes 2; UpdateAfterItemsChanged then renumbers the whole list
                // 0 to 4 anyway.
                for (int i = selectedIndex + 1; i < OverlappingItems.Count; i++)
                {
                    OverlappingItems[i].Index = i + 1;
                }

                // The new item copies the image currently in ImageService as Bgra32 data, under a
                // name from NameService checked against the overlapping names.
                var newItem = new ItemModel()
                {
                    Index = selectedIndex + 1,
                    Name = NameService.GetAvailableName(imageService.CurrentImageName, NameType.Overlapping),
                    Data = imageService.ConvertToBgra32()
                };
                OverlappingItems.Insert(selectedIndex + 1, newItem);
                // Selecting the new item pushes its data back into ImageService through the
                // SelectedOverlappingItem setter.
                SelectedOverlappingItem = newItem;
            }
            else
            {
                int count = OverlappingItems.Count;
                var newItem = new ItemModel()
                {
                    Index = count,
                    Name = NameService.GetAvailableName(imageService.CurrentImageName, NameType.Overlapping),
                    Data = imageService.ConvertToBgra32()
                };
                OverlappingItems.Add(newItem);
                SelectedOverlappingItem = newItem;
            }
            
            UpdateAfterItemsChanged();
        }

        public ICommand RemoveOlItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once RemoveOlItem command is invoked
        /// </summary>
        private void OnRemoveOlItemExecute()
        {
            // Nothing to remove on an empty list, and the flags aren't refreshed in that case.
            if (OverlappingItems.Count == 0)
            {
                return;
            }
      
            var selectedIndex = 0;
            if (SelectedOverlappingItem != null)
            {
                selectedIndex = OverlappingItems.IndexOf(SelectedOverlappingItem);

                OverlappingItems.Remove(SelectedOverlappingItem);

                if (isExpanded)
                {
                    SelectedOverlappingItem = null;
                }
                else
                {
                    // Keeps the selection at the same position, or falls back to the new last
                    // item. Example: removing index 3 of four items leaves three, 3 is not below
                    // 3, so the item at index 2 is selected; removing the only item selects null.
                    SelectedOverlappingItem = selectedIndex < OverlappingItems.Count
                                                        ? OverlappingItems[selectedIndex]
                                                        : OverlappingItems.LastOrDefault();
                }
                    
            }
            else
            {
                // Without a selection the last item is removed.
                OverlappingItems.Remove(OverlappingItems.LastOrDefault());

                if (isExpanded)
                {
                    SelectedOverlappingItem = null;
                }
                else
                {
                    SelectedOverlappingItem = OverlappingItems.LastOrDefault();
                }
            }

            UpdateAfterItemsChanged();
        }

        public ICommand ClearOlItemCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once ClearOlItem command is invoked
        /// </summary>
        private void OnClearOlItemExecute()
        {
            OverlappingItems.Clear();

            UpdateAfterItemsChanged();
        }

        public ICommand OverlapCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once Overlap command is invoked
        /// </summary>
        private void OnOverlapExecute()
        {
            OverlappedData = null;

            if (OverlappingItems.Count == 0)
            {
                return;
            }

            // Output size and buffer lengths come from the first item; every other item is read at
            // the same indexes, so each needs arrays at least that long.
            var result = new ImageData();

            result.XSize = OverlappingItems[0].Data.XSize;
            result.YSize = OverlappingItems[0].Data.YSize;

            result.MultiChannelsData = new byte[OverlappingItems[0].Data.MultiChannelsData.Length];
            result.SingleChannelData = new byte[OverlappingItems[0].Data.SingleChannelData.Length];

            // Each byte is the sum of that byte across all items, wrapped modulo 256 rather than
            // clamped. Example: 200 + 100 = 300, stored as 44.
            for (int i = 0; i < result.MultiChannelsData.Length; i++)
            {
                int sum = 0;
                for (int j = 0; j < OverlappingItems.Count; j++)
                {
                    sum += OverlappingItems[j].Data.MultiChannelsData[i];
                }
                result.MultiChannelsData[i] = (byte)(sum % 256);
            }

            // The single-channel buffer is combined the same way.
            for (int i = 0; i < result.SingleChannelData.Length; i++)
            {
                int sum = 0;
                for (int j = 0; j < OverlappingItems.Count; j++)
                {
                    sum += OverlappingItems[j].Data.SingleChannelData[i];
                }
                result.SingleChannelData[i] = (byte)(sum % 256);
            }

            OverlappedData = result;

            // The result becomes the service's current image under the fixed name Overlapped.
            imageService.UpdateOriginalImageData(OverlappedData);
            imageService.CurrentImageName = "Overlapped";
        }

        public ICommand AddToSeqCommand { get; private set; }
        /// <summary>
        /// The method or action to execute once AddToSeq command is invoked
        /// </summary>
        private void OnAddToSeqExecute()
        {

            // Overlap and append run on a task-pool task, so the command returns before the result
            // reaches the sequence; the selection is cleared only when an overlap result exists.
            Task.Factory.StartNew(() => {
                OnOverlapExecute();
                if (OverlappedData != null)
                {
                    sequence.Add(OverlappedData);

                    SelectedOverlappingItem = null;
                }
            });
        }
        #endregion


        public SlideViewModel(IEventAggregator ea, ImageService imgService)
        {
            this.eventAggregator = ea;
            this.imageService = imgService;
            // The ribbon handler is given this view model and the shared ImageService.
            this.ribbonContentEventHandler = new RibbonContentEventHandler(ea, this, this.imageService);

            // The sequence comes from the container rather than the constructor parameters, and
            // Init runs before any command can reach it.
            this.sequence = ContainerLocator.Container.Resolve<EXULUSSequence>();
            this.sequence.Init();

            SequenceDragFinishCommand = new DelegateCommand(SequenceDragFinishCommandExecute);
            OverlappingDragFinishCommand = new DelegateCommand(OverlappingDragFinishCommandExecute);

            AddSeqItemCommand = new DelegateCommand(OnAddSeqItemExecute);
            RemoveSeqItemCommand = new DelegateCommand(OnRemoveSeqItemExecute);
            ClearSeqItemCommand = new DelegateCommand(OnClearSeqItemExecute);
            StartSeqCommand = new DelegateCommand(OnStartSeqExecute);
            PauseSeqCommand = new DelegateCommand(OnPauseSeqExecute);
            ContinueSeqCommand = new DelegateCommand(OnContinueSeqExecute);
            StopSeqCommand = new DelegateCommand(OnStopSeqExecute);
            ApplyToAllSeqCommand = new DelegateCommand(OnApplyToAllSeqExecute);
            AddOlItemCommand = new DelegateCommand(OnAddOlItemExecute);
            RemoveOlItemCommand = new DelegateCommand(OnRemoveOlItemExecute);
            ClearOlItemCommand = new DelegateCommand(OnClearOlItemExecute);
            OverlapCommand = new DelegateCommand(OnOverlapExecute);
            AddToSeqCommand = new DelegateCommand(OnAddToSeqExecute);

            // Hooking CollectionChanged keeps NameService's name list and the per-item
            // PropertyChanged handlers in step with the list.
            OverlappingItems.CollectionChanged += OverlappingItems_CollectionChanged;

            // Only the running-state handler is marshalled to the UI thread; the other three run
            // on the publisher's thread.
            eventAggregator.GetEvent<UpdateSequenceStateEvent>().Subscribe(OnSequenceStateUpdated, ThreadOption.UIThread);
            eventAggregator.GetEvent<CreateD2DDisplayerEvent>().Subscribe(OnCreateD2DDisplayer);
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Subscribe(OnUpdateExpanderState);
            eventAggregator.GetEvent<ImageSourceChangedEvent>().Subscribe(OnImageSourceChanged);
        }
        /// <summary>
        /// Unsubscribes the same handlers when the object is finalized.
        /// </summary>
        ~SlideViewModel()
        {
            OverlappingItems.CollectionChanged -= OverlappingItems_CollectionChanged;

            eventAggregator.GetEvent<UpdateSequenceStateEvent>().Unsubscribe(OnSequenceStateUpdated);
            eventAggregator.GetEvent<CreateD2DDisplayerEvent>().Unsubscribe(OnCreateD2DDisplayer);
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Unsubscribe(OnUpdateExpanderState);
            eventAggregator.GetEvent<ImageSourceChangedEvent>().Unsubscribe(OnImageSourceChanged);
        }

        private void OnSequenceStateUpdated(bool isRunning)
        {
            IsSequenceRunning = isRunning;
        }

        private void OnCreateD2DDisplayer()
        {
            // Both lists are copied before the task starts, so later edits to the collections
            // don't disturb the background loops.
            var sequenceItems = this.sequence.Items.ToList();
            var overlappingItems = OverlappingItems.ToList();
            Task.Run(() =>
            {
                // Waits half a second, then resizes every item's image data to the ImageService
                // screen size.
                Thread.Sleep(500);

                foreach (var item in sequenceItems)
                {
                    item.Data.Resize(this.imageService.ScreenWidth, this.imageService.ScreenHeight);
                }

                foreach (var item in overlappingItems)
                {
                    item.Data.Resize(this.imageService.ScreenWidth, this.imageService.ScreenHeight);
                }
            });
        }

        private void OnUpdateExpanderState(bool expanded)
        {
            isExpanded = expanded;
        }

        private void OnImageSourceChanged()
        {
            // A new image source drops both selections; clearing the overlapping selection does
            // not reset ImageService.
            this.Sequence.SelectedItem = null;

            this.SelectedOverlappingItem = null;
        }

        private void OverlappingItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NameService.OverlappingNames is rebuilt on every change so name lookups see the
            // current list.
            NameService.OverlappingNames = OverlappingItems.Select(i => i.Name).ToList();

            if (e.NewItems != null)
            {
                foreach (ItemModel newItem in e.NewItems)
                {
                    // Each added item is watched for renames, and removed items are unhooked.
                    newItem.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (ItemModel oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A renamed item is passed back through GetAvailableName, and its resulting name
            // becomes the service's current image name.
            if (e.PropertyName == "Name")
            {
                var item = sender as ItemModel;

                if (item != null)
                {
                    item.Name = NameService.GetAvailableName(item.Name, NameType.Overlapping);

                    imageService.CurrentImageName = item.Name;
                }
            }

            // The name list is refreshed on every property change, not only Name.
            NameService.OverlappingNames = OverlappingItems.Select(i => i.Name).ToList();
        }

        private void OverlappingDragFinishCommandExecute()
        {
            try
            {
                // A missing drop target yields -1 and the drop is ignored. Example: dragging A
                // onto C in A,B,C,D gives target 2; removing A leaves B,C,D, and inserting at 2
                // gives B,C,A,D.
                int targetIndex = OverlappingItems.IndexOf((ItemModel)this.targetOverlappingDropItem);
                if (targetIndex < 0)
                {
                    return;
                }

                OverlappingItems.Remove((ItemModel)currentOverlappingDragItem);
                OverlappingItems.Insert(targetIndex, (ItemModel)currentOverlappingDragItem);

                UpdateOverlappingItemsIndex();
            }
            catch (Exception)
            {
                // Any failure, such as a drop object of another type failing the cast, is logged
                // as a warning to a file named from the product description and serial number
                // instead of being rethrown.
                LogHelper.Warn($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt", "Overlapping drag reorder failed");
            }
        }

        private void SequenceDragFinishCommandExecute()
        {
            try
            {
                // Same remove-then-insert reorder as the overlapping list, applied to
                // Sequence.Items and renumbered by the sequence.
                int targetIndex = Sequence.Items.IndexOf((SequenceItem)this.targetSequenceDropItem);
                if (targetIndex < 0)
                {
                    return;
                }

                Sequence.Items.Remove((SequenceItem)currentSequenceDragItem);
                Sequence.Items.Insert(targetIndex, (SequenceItem)currentSequenceDragItem);

                Sequence.UpdateItemsIndex();
            }
            catch (Exception)
            {
                LogHelper.Warn($"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt","Sequence drag reorder failed");
            }
        }

        private void UpdateOverlappingItemsIndex()
        {
            // Indexes are 0-based list positions.
            for (int i = 0; i < OverlappingItems.Count; i++)
            {
                OverlappingItems[i].Index = i;
            }
        }



        /// <summary>
        /// Renumbers the items and re-raises the three count-dependent flags.
        /// </summary>
        public void UpdateAfterItemsChanged()
        {
            UpdateOverlappingItemsIndex();

            RaisePropertyChanged(nameof(IsAddEnable));
            RaisePropertyChanged(nameof(IsClearEnable));
            RaisePropertyChanged(nameof(IsAddToSeqEnable));
        }
    }
}
