/*
 * Draws an axis-aligned rectangle region whose Rect is kept in physical coordinates and rendered
 * as a closed four-corner figure in screen coordinates. A physical point inside Rect counts as a
 * body hit (-1).
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicRectangle : GraphicRectangleBase
{
    protected override void DrawROI(DrawingContext drawingContext)
    {
        drawingContext.DrawGeometry(DrawFill, DrawPen, GetGeometry(Rect));
    }

    /// <summary>
    /// The test compares physical units, so only the inside of Rect counts; handles are tested
    /// before this by the base class.
    /// </summary>
    protected override int GetBodyHitTestResult(Point pointInPhysical)
    {
        if (Rect.Contains(pointInPhysical))
        {
            return -1;
        }
        return -2;
    }

    public override bool IntersectsWith(Rect r)
    {
        return r.IntersectsWith(Rect);
    }

    protected override Geometry GetGeometry(Rect rect)
    {
        var rec = Coordinate.GetScreenRectFromPhysical(rect);
        var sg = new StreamGeometry();
        using (var ctx = sg.Open())
        {
            // The closed figure supplies the fourth edge from the bottom-left corner back to the
            // top-left.
            ctx.BeginFigure(rec.TopLeft, true, true);
            ctx.LineTo(rec.TopRight, true, false);
            ctx.LineTo(rec.BottomRight, true, false);
            ctx.LineTo(rec.BottomLeft, true, false);
        }
        sg.Freeze();
        return sg;
    }
}
