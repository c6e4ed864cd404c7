/*
 * Draws a crosshair over the whole physical area: a horizontal line and a vertical line through
 * its center, plus a small square around the center. All three are built into one frozen
 * StreamGeometry and stroked with DrawPen. Endpoints are computed in physical coordinates and then
 * converted to screen, so the crosshair follows zoom and pan.
 */
using DrawingTool.Factory.Material;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DrawingTool.Factory.Products
{
    public class GraphicCrosshair : GraphicROIBase, IRelativeGraphic
    {
        protected override void OnDraw(DrawingContext drawingContext)
        {
            // The midpoints of the left and right edges give the horizontal line.
            var h1p1 = Coordinate.PhysicalRect.TopLeft + (Coordinate.PhysicalRect.BottomLeft - Coordinate.PhysicalRect.TopLeft) / 2;
            var h1p2 =Coordinate.PhysicalRect.TopRight + (Coordinate.PhysicalRect.BottomRight - Coordinate.PhysicalRect.TopRight) / 2;
            h1p1 = Coordinate.GetScreenPointFromPhysical(h1p1);
            h1p2 = Coordinate.GetScreenPointFromPhysical(h1p2);

            // The midpoints of the top and bottom edges give the vertical line.
            var v1p1 = Coordinate.PhysicalRect.TopLeft + (Coordinate.PhysicalRect.TopRight - Coordinate.PhysicalRect.TopLeft) / 2;
            var v1p2 =Coordinate. PhysicalRect.BottomLeft + (Coordinate.PhysicalRect.BottomRight - Coordinate.PhysicalRect.BottomLeft) / 2;
            v1p1 = Coordinate.GetScreenPointFromPhysical(v1p1);
            v1p2 = Coordinate.GetScreenPointFromPhysical(v1p2);

            // The center takes its X from the vertical line and its Y from the horizontal line.
            var center = new Point(v1p1.X, h1p1.Y);
            
            // The square's half-size is one twentieth of the smaller screen dimension. For
            // example, a 400 × 200 screen area gives diffx 20 and diff 10, so the square is 20 ×
            // 20.
            double diff = (v1p2.Y - v1p1.Y) / 20.0;
            double diffx= (h1p2.X - h1p1.X) / 20.0;
            diff=Math.Min(diff,diffx);

            var pc1 = new Point(center.X - diff, center.Y - diff);
            var pc2 = new Point(center.X + diff, center.Y - diff);
            var pc3 = new Point(center.X - diff, center.Y + diff);
            var pc4 = new Point(center.X + diff, center.Y + diff);

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(h1p1, true, false);
                ctx.LineTo(h1p2, true, false);
                ctx.BeginFigure(v1p1, true, false);
                ctx.LineTo(v1p2, true, false);
                // Only the square's figure is closed, so its fourth side is drawn while the two
                // lines stay open. The order pc1, pc2, pc4, pc3 walks around the corners instead
                // of crossing the square.
                ctx.BeginFigure(pc1, true, true);
                ctx.LineTo(pc2, true, false);
                ctx.LineTo(pc4, true, false);
                ctx.LineTo(pc3, true, false);
            }
            // Freezing makes the geometry unmodifiable, which lets WPF render it more cheaply.
            geometry.Freeze();
            drawingContext.DrawGeometry(null, DrawPen, geometry);
        }

        protected override void SetContextBinding()
        {
            base.SetContextBinding();
            if (DataContext is CrosshairViewModel)
            {
                SetBinding(StrokeProperty, null, null, BindingMode.TwoWay, null);
            }
        }
    }
}
