/*
 * Draws an image stretched over its Rect, which is in physical units. Image and Rect are bound to
 * the ImageViewModel of the same names, and a change of either redraws.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Products
{
    public class GraphicImage : GraphicBase
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            nameof(Image), typeof(ImageSource), typeof(GraphicImage), new PropertyMetadata(null, RedrawCallback));

        public static readonly DependencyProperty RectProperty = DependencyProperty.Register(
            nameof(Rect), typeof(Rect), typeof(GraphicImage), new PropertyMetadata(default(Rect), RedrawCallback));

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public Rect Rect
        {
            get => (Rect)GetValue(RectProperty);
            set => SetValue(RectProperty, value);
        }

        private static void RedrawCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GraphicImage)d).Draw();
        }

        protected override void OnDraw(DrawingContext drawingContext)
        {
            if (Image != null)
            {
                drawingContext.DrawImage(Image, Coordinate.GetScreenRectFromPhysical(Rect));
            }
        }

        protected override void SetContextBinding()
        {
            SetBinding(ImageProperty, null);
            SetBinding(RectProperty, null);
        }
    }
}
