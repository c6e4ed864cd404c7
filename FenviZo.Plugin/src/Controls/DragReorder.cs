/*
 * Makes the rows of an ItemsControl draggable onto one another. Setting the attached Command on
 * the list turns dropping on and hooks two handlers. A mouse move with the left button down over a
 * row starts a move drag that carries the row's item under a private data format. A drop over a
 * different row of the same list writes both items to the attached properties and then executes
 * Command with a null parameter. The reordering itself is left to the command; nothing here
 * changes the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenviZo.Plugin.Controls
{
    /// <summary>
    /// Reorders the rows of a list by drag and drop: on a drop it sets DragItem (the row dragged) and
    /// DropItem (the row dropped on), both bound two-way to the view model, then runs Command.
    /// </summary>
    public static class DragReorder
    {
        /// <summary>
        /// A drag from anywhere else lacks this format, so GetData returns null for it and the drop
        /// is ignored.
        /// </summary>
        private const string DataFormat = nameof(DragReorder);

        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(DragReorder), new PropertyMetadata(null, OnCommandChanged));

        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding push the item to the view model without
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty DragItemProperty = DependencyProperty.RegisterAttached(
            "DragItem", typeof(object), typeof(DragReorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropItemProperty = DependencyProperty.RegisterAttached(
            "DropItem", typeof(object), typeof(DragReorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        public static object GetDragItem(DependencyObject obj) => obj.GetValue(DragItemProperty);

        public static void SetDragItem(DependencyObject obj, object value) => obj.SetValue(DragItemProperty, value);

        public static object GetDropItem(DependencyObject obj) => obj.GetValue(DropItemProperty);

        public static void SetDropItem(DependencyObject obj, object value) => obj.SetValue(DropItemProperty, value);

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are added only on the change from no command, so replacing one command with
            // another keeps a single set. The command is read again at each drop. On anything that
            // is not an ItemsControl, the value is only stored.
            if (d is ItemsControl list && e.OldValue == null)
            {
                list.AllowDrop = true;
                list.PreviewMouseMove += List_PreviewMouseMove;
                list.Drop += List_Drop;
            }
        }

        /// <summary>
        /// The item of the row that holds element, or null outside the rows.
        /// </summary>
        private static object ItemAt(ItemsControl list, object element)
        {
            // ContainerFromElement walks up from the element to this list's row container. Empty
            // space or a scrollbar yields null.
            var container = element is DependencyObject d ? ItemsControl.ContainerFromElement(list, d) : null;
            return container == null ? null : list.ItemContainerGenerator.ItemFromContainer(container);
        }

        private static void List_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var list = (ItemsControl)sender;
            // A press inside a TextBox is left alone so text can still be selected by dragging.
            // The drag starts on the first move with the button down, and DoDragDrop does not
            // return until the drag ends.
            if (e.LeftButton == MouseButtonState.Pressed && !(e.OriginalSource is TextBox) && ItemAt(list, e.OriginalSource) is object item)
            {
                DragDrop.DoDragDrop(list, new DataObject(DataFormat, item), DragDropEffects.Move);
            }
        }

        private static void List_Drop(object sender, DragEventArgs e)
        {
            var list = (ItemsControl)sender;
            object dragged = e.Data.GetData(DataFormat);
            object target = ItemAt(list, e.OriginalSource);
            // Rejects foreign data, drops outside the rows, drops onto the dragged row itself, and
            // items dragged from another list.
            if (dragged == null || target == null || dragged == target || !list.Items.Contains(dragged))
            {
                return;
            }

            // Both items are set before the command runs, so the command sees them through its
            // bindings. CanExecute is not consulted.
            SetDragItem(list, dragged);
            SetDropItem(list, target);
            GetCommand(list)?.Execute(null);
        }
    }
}
