// Stand-in for the Telerik controls (not served here): a TabControl whose SelectionChanged handlers take RadSelectionChangedEventArgs.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, IList removedItems, IList addedItems)
            : base(id, removedItems, addedItems)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            if (genericHandler is EventHandler<RadSelectionChangedEventArgs> handler)
            {
                handler(genericTarget, this);
            }
            else
            {
                genericHandler.DynamicInvoke(genericTarget, this);
            }
        }
    }

    public class RadTabControl : TabControl
    {
        /// <summary>Raised by this control only, after its own selection changed.</summary>
        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Direct, typeof(EventHandler<RadSelectionChangedEventArgs>), typeof(RadTabControl));

        public new event EventHandler<RadSelectionChangedEventArgs> SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseEvent(new RadSelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }
    }
}
