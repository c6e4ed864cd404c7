/*
 * Base of every graphic on a canvas: a DrawingVisual that draws itself through OnDraw in screen
 * units of its Coordinate and draws nothing while it has none. Setting DataContext runs
 * SetContextBinding, where subclasses bind their dependency properties to the view model.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DrawingTool.Factory.Products
{
    public abstract class GraphicBase : DrawingVisual
    {
        private Coordinate _coordinate;
        private object _dataContext;

        protected GraphicBase() { }

        public Coordinate Coordinate
        {
            get => _coordinate;
            set { _coordinate = value; Draw(); }
        }

        public object DataContext
        {
            get => _dataContext;
            set { _dataContext = value; SetContextBinding(); }
        }

        /// <summary>
        /// False hides the graphic from WPF hit tests.
        /// </summary>
        public bool IsHitTestVisible { get; set; } = true;

        /// <summary>
        /// Redraws right away; without a Coordinate the graphic is left empty.
        /// </summary>
        public void Draw()
        {
            using DrawingContext drawingContext = RenderOpen();
            if (Coordinate != null)
            {
                OnDraw(drawingContext);
            }
        }

        protected abstract void OnDraw(DrawingContext drawingContext);

        protected virtual void SetContextBinding() { }

        /// <summary>
        /// Binds dp to the DataContext property named path, or named like dp when path is null. The
        /// default mode is two-way where the view-model property can be written, so changes the
        /// graphic makes itself (moves, resizes) reach the view model.
        /// </summary>
        protected void SetBinding(DependencyProperty dp, IValueConverter converter, string path = null,
            BindingMode mode = BindingMode.Default, object converterParameter = null)
        {
            path ??= dp.Name;
            if (mode == BindingMode.Default && DataContext?.GetType().GetProperty(path)?.CanWrite == true)
            {
                mode = BindingMode.TwoWay;
            }
            BindingOperations.SetBinding(this, dp, new Binding(path)
            {
                Source = DataContext,
                Mode = mode,
                Converter = converter,
                ConverterParameter = converterParameter,
            });
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return IsHitTestVisible ? base.HitTestCore(hitTestParameters) : null;
        }

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return IsHitTestVisible ? base.HitTestCore(hitTestParameters) : null;
        }
    }
}
