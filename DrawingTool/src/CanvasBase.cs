/*
 * A canvas whose visual children are the graphics made by GraphicFactory for each view model in
 * Items, kept in step with the collection when it reports changes. All graphics share Coordinate
 * and redraw when it changes; the canvas pushes its own size into it as SizeChangedBehavior says.
 * CurrentTool is connected and disconnected once per change and shows the tool's cursor. A
 * transparent background takes the mouse over the whole area. It also works off-screen, as
 * DrawingToolHelper uses it.
 */
using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;
using DrawingTool.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DrawingTool
{
    /// <summary>
    /// Children are plain Visuals held in VisualColletion, and WPF renders and hit-tests them only
    /// through the VisualChildrenCount and GetVisualChild overrides below.
    /// </summary>
    public class CanvasBase : FrameworkElement
    {
        /// <summary>
        /// One static instance serves every canvas whose GraphicFactory is null.
        /// </summary>
        private static readonly IGraphicFactory DefaultFactory = new GraphicFactory();

        public static readonly DependencyProperty CoordinateProperty = DependencyProperty.Register(
            nameof(Coordinate), typeof(Coordinate), typeof(CanvasBase), new PropertyMetadata(null, CoordinatePropertyChangedCallback));

        /// <summary>
        /// Typed as IEnumerable so any sequence is accepted. Only an INotifyCollectionChanged one
        /// keeps the graphics in step; any other is read only when set or when UpdateVisuals runs.
        /// Elements that are not GraphicViewModelBase are skipped.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(IEnumerable), typeof(CanvasBase), new PropertyMetadata(null, ItemsPropertyChangedCallback));

        public static readonly DependencyProperty GraphicFactoryProperty = DependencyProperty.Register(
            nameof(GraphicFactory), typeof(IGraphicFactory), typeof(CanvasBase), new PropertyMetadata(null, GraphicFactoryPropertyChangedCallback));

        /// <summary>
        /// WPF runs the callback only when the value really changes, so setting the same tool
        /// instance again neither disconnects nor reconnects it.
        /// </summary>
        public static readonly DependencyProperty CurrentToolProperty = DependencyProperty.Register(
            nameof(CurrentTool), typeof(ToolBase), typeof(CanvasBase), new PropertyMetadata(null, CurrentToolPropertyChangedCallback));

        public CanvasBase()
        {
            VisualColletion = new SortedVisualCollection(this, new BaseVisualComparer());
            // WPF raises key events on an element only while it can hold keyboard focus.
            Focusable = true;
            // Keeps graphics that are panned or zoomed past the edges from drawing outside the
            // canvas.
            ClipToBounds = true;
        }

        public Coordinate Coordinate
        {
            get => (Coordinate)GetValue(CoordinateProperty);
            set => SetValue(CoordinateProperty, value);
        }

        /// <summary>
        /// The view models (GraphicViewModelBase) to show.
        /// </summary>
        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// Makes the graphics; a GraphicFactory is used while it is null.
        /// </summary>
        public IGraphicFactory GraphicFactory
        {
            get => (IGraphicFactory)GetValue(GraphicFactoryProperty);
            set => SetValue(GraphicFactoryProperty, value);
        }

        public ToolBase CurrentTool
        {
            get => (ToolBase)GetValue(CurrentToolProperty);
            set => SetValue(CurrentToolProperty, value);
        }

        public List<Type> AvailableTools { get; set; } = new();

        public SizeChangedBehavior SizeChangedBehavior { get; set; } = SizeChangedBehavior.FitToCanvas;

        protected SortedVisualCollection VisualColletion { get; }

        protected override int VisualChildrenCount => VisualColletion.Count;

        protected override Visual GetVisualChild(int index) => VisualColletion[index];

        private static void CoordinatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (CanvasBase)d;
            if (e.OldValue is Coordinate oldCoordinate)
            {
                // Unsubscribing matters when the old coordinate is shared, or it would keep
                // redrawing this canvas.
                oldCoordinate.Changed -= canvas.Coordinate_Changed;
            }
            if (e.NewValue is Coordinate newCoordinate)
            {
                newCoordinate.Changed += canvas.Coordinate_Changed;
            }
            foreach (var graphic in canvas.VisualColletion.OfType<GraphicBase>())
            {
                // The Coordinate setter on GraphicBase redraws each graphic at once; a null value
                // leaves every graphic empty.
                graphic.Coordinate = (Coordinate)e.NewValue;
            }
            // Gives the new coordinate this canvas's size and, with FitToCanvas, fits it right
            // away.
            canvas.PushSize();
        }

        private static void ItemsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (CanvasBase)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= canvas.Items_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += canvas.Items_CollectionChanged;
            }
            // A full rebuild, because the current graphics belong to the previous collection.
            canvas.UpdateVisuals();
        }

        private static void GraphicFactoryPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CanvasBase)d).UpdateVisuals();
        }

        private static void CurrentToolPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (CanvasBase)d;
            if (e.OldValue != null)
            {
                // During this callback CurrentTool already returns the new tool, so an override of
                // DisconnectTool cannot reach the old one through it.
                canvas.DisconnectTool();
            }
            if (e.NewValue != null)
            {
                canvas.ConnectTool();
            }
        }

        private void Coordinate_Changed(object sender, EventArgs e)
        {
            foreach (var graphic in VisualColletion.OfType<GraphicBase>())
            {
                // Every mapping change, even one pan step, redraws all graphics immediately.
                graphic.Draw();
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New graphics are added whatever index the items were inserted at;
                    // NewStartingIndex is not used.
                    foreach (var vm in e.NewItems.OfType<GraphicViewModelBase>())
                    {
                        AddGraphic(vm);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Graphics are matched to removed items through DataContext. ToList takes a
                    // snapshot so the collection is not changed while it is being enumerated.
                    var removed = VisualColletion.OfType<GraphicBase>().Where(g => e.OldItems.Contains(g.DataContext)).ToList();
                    foreach (var graphic in removed)
                    {
                        VisualColletion.Remove(graphic);
                    }
                    break;
                // Replace, Move and Reset all rebuild. For example, ObservableCollection.Clear
                // raises Reset, so the canvas ends up empty.
                default:
                    UpdateVisuals();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds every graphic from Items.
        /// </summary>
        public void UpdateVisuals()
        {
            // Clearing first stops graphics from an earlier Items from lingering. A null Items
            // leaves the canvas empty.
            VisualColletion.Clear();
            foreach (var vm in Items?.OfType<GraphicViewModelBase>() ?? Enumerable.Empty<GraphicViewModelBase>())
            {
                AddGraphic(vm);
            }
        }

        private void AddGraphic(GraphicViewModelBase vm)
        {
            // The graphics cannot draw a ROI or a ruler without a stroke.
            if (vm is ROIViewModelBase { Stroke: null } roi)
            {
                // The stroke is written to the view model itself, so a rebuilt graphic keeps the
                // same colour. A view model that already has a stroke is left alone.
                roi.Stroke = new SolidColorBrush(GenerateColor.Current);
            }
            else if (vm is GraphicRelativeLineViewModelBase { Stroke: null } line)
            {
                line.Stroke = new SolidColorBrush(GenerateColor.Current);
            }
            GraphicBase graphic = (GraphicFactory ?? DefaultFactory).GetGraphic(vm);
            // The coordinate is set before the graphic is added, which draws it once through the
            // GraphicBase setter.
            graphic.Coordinate = Coordinate;
            GraphicAdding(graphic);
            VisualColletion.Add(graphic);
        }

        /// <summary>
        /// Lets a subclass adjust each graphic before it joins the visual collection.
        /// </summary>
        protected virtual void GraphicAdding(GraphicBase graphic) { }

        protected virtual void ConnectTool()
        {
            // The callback calls this only when the new tool is non-null.
            Cursor = CurrentTool.GetCursor();
        }

        protected virtual void DisconnectTool()
        {
            // A null cursor makes WPF fall back to the cursor inherited from the parent.
            Cursor = null;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            PushSize();
        }

        private void PushSize()
        {
            // Skips while there is no coordinate, while NoChange is set, or before layout has
            // given the canvas a non-zero size. For example, a canvas still sized 0×0 never
            // overwrites SizeOnScreen.
            if (Coordinate == null || SizeChangedBehavior == SizeChangedBehavior.NoChange || RenderSize.Width <= 0 || RenderSize.Height <= 0)
            {
                return;
            }
            // SizeOnScreen raises Changed, so all graphics redraw at the new size.
            Coordinate.SizeOnScreen = RenderSize;
            if (SizeChangedBehavior == SizeChangedBehavior.FitToCanvas)
            {
                // FitToCanvas refits on every resize and drops any zoom or pan. Other behaviours
                // keep the scale and translate and change only the size.
                Coordinate.AutoFit();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
