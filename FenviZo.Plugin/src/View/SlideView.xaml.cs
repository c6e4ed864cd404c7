/*
 * Code-behind for the slide panel, which has a sequence grid and an overlapping-item grid inside a
 * tab control. Grid selection is mirrored into each sequence item's IsFocused flag, and newly
 * selected rows are scrolled into view. On grid focus or a tab change, it may publish
 * UpdateExpanderStateEvent with false and reassign the current selection to itself, so the view
 * model's setter runs again for the same item.
 */
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using FenviZo.Plugin.EventHandler;
using FenviZo.Plugin.ViewModel;
using Telerik.Windows.Controls;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// SlideView.xaml 的交互逻辑
    /// </summary>
    public partial class SlideView : UserControl
    {
        private IEventAggregator eventAggregator;
        public SlideView(IEventAggregator ea)
        {
            InitializeComponent();

            eventAggregator = ea;
        }

        private void sequenceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as SlideViewModel;
            // Flags are rebuilt only while the sequence has a selected item. All items are cleared
            // first, then every row selected in the grid (there may be several) is set, so
            // IsFocused matches the grid exactly.
            if (viewModel is not null && viewModel.Sequence.SelectedItem is not null)
            {
                foreach (var item in viewModel.Sequence.Items)
                { 
                    item.IsFocused = false;
                }

                foreach (var item in sequenceGrid.SelectedItems)
                {
                    ((Model.SequenceItem)item).IsFocused = true;
                }
            }

            // AddedItems is empty when a selection only shrinks, for example when a row is
            // deselected, so there is nothing new to scroll to.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Only the first newly added item is scrolled to, even when several were added at
            // once.
            sequenceGrid.ScrollIntoView(e.AddedItems[0]);
        }

        private void olDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            olDataGrid.ScrollIntoView(e.AddedItems[0]);
        }

        private void sequenceGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Every focus of either grid publishes false, whether or not anything is selected.
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Publish(false);

            var viewModel = DataContext as SlideViewModel;
            if (viewModel is not null && viewModel.Sequence.SelectedItem is not null)
            {
                // Assigning the value to itself re-runs the SelectedItem setter, so whatever it
                // triggers happens again when the grid regains focus.
                viewModel.Sequence.SelectedItem = viewModel.Sequence.SelectedItem;
            }
        }

        private void olDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Publish(false);

            var viewModel = DataContext as SlideViewModel;
            if (viewModel is not null && viewModel.SelectedOverlappingItem is not null)
            {
                // The same self-assignment applies to the overlapping grid's selection.
                viewModel.SelectedOverlappingItem = viewModel.SelectedOverlappingItem;
            }
        }

        private void tabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            var viewModel = DataContext as SlideViewModel;

            if (viewModel is not null)
            {
                // Index 0 re-applies the sequence selection and publishes false only if an item is
                // selected; index 1 clears the overlapping selection; any other index changes
                // nothing.
                switch (tabControl.SelectedIndex)
                {
                    case 0:
                        viewModel.Sequence.SelectedItem = viewModel.Sequence.SelectedItem;
                        if (viewModel.Sequence.SelectedItem is not null)
                        {
                            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Publish(false);
                        }
                        break;
                    case 1:
                        viewModel.SelectedOverlappingItem = null;
                        break;
                    default:
                        break;
                }
            }

        }
    }
}
