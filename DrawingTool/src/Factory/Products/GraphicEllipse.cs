/*
 * Ellipse visual built on the rectangle base. Rect stays in physical coordinates and is converted
 * to screen coordinates only for drawing, while hit tests and overlap checks run directly in
 * physical units.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Products
{
    public class GraphicEllipse : GraphicRectangleBase
    {
        protected override void DrawROI(DrawingContext drawingContext)
        {
            var g = GetGeometry(Rect);
            drawingContext.DrawGeometry(DrawFill, DrawPen, g);
        }

        public override int GetHitTestResult(Point pointInPhysical)
        {
            return base.GetHitTestResult(pointInPhysical);
        }

        protected override int GetBodyHitTestResult(Point pointInPhysical)
        {
            // The body hit test returns -1 when the point lies inside the ellipse fill and -2
            // otherwise, so the corners of the bounding box outside the curve do not count as
            // hits.
            if (new EllipseGeometry(Rect).FillContains(pointInPhysical))
            {
                return -1;
            }
            return -2;
        }

        public override bool IntersectsWith(Rect r)
        {
            RectangleGeometry rect = new RectangleGeometry(r);
            EllipseGeometry ellipse = new EllipseGeometry(Rect);
            // The result is true when the ellipse and r overlap by any amount, unlike the
            // Isintersect helpers, which require a minimum overlap size.
            var intersection = Geometry.Combine(rect, ellipse, GeometryCombineMode.Intersect, null);
            return !intersection.IsEmpty();
        }
        
        protected override Geometry GetGeometry(Rect rect)
        {
            // The center and radii come from the screen-space bounding box. For example, a screen
            // rect from (10,20) to (50,40) gives center (30,30), radiusX 20 and radiusY 10.
            var r = Coordinate.GetScreenRectFromPhysical(rect);
            var center = new Point((r.Left+r.Right) /2, (r.Top+r.Bottom) / 2);
            var radiusX =(r.Right-r.Left)/2;
            var radiusY = (r.Bottom - r.Top)/2;
            EllipseGeometry eg = new EllipseGeometry(center, radiusX, radiusY);
            eg.Freeze();
            return eg;
        }
    }
}
