/*
 * Draws a dashed outline rectangle for Rect that can never be selected and shows no label.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicSelection : GraphicRectangle
{
    Pen _pen;

    public GraphicSelection(Rect rect, Brush stroke) : base() 
    {
        // The caller's brush is frozen in place, so Stroke reuses it without cloning and the
        // caller can no longer modify it.
        stroke.Freeze();
        Rect = rect;
        Stroke = stroke;
        IsSelectable = false;
        _pen = new Pen(Stroke.IsFrozen ? Stroke : Stroke.Clone(), 2);
        // Dash values scale with the 2 pixel thickness, giving 4 pixels on and 8 off.
        _pen.DashStyle = new DashStyle(new double[] { 2, 4 }, 0);
        _pen.Freeze();
    }
    protected override void DrawRender(DrawingContext drawingContext)
    {
    }

    protected override void DrawROI(DrawingContext drawingContext)
    {
        var myPathGeometry = new StreamGeometry();
        var screenRect = Coordinate.GetScreenRectFromPhysical(Rect);
        using (StreamGeometryContext sgc = myPathGeometry.Open())
        {
            // A closed four-corner figure, stroked with no fill.
            sgc.BeginFigure(screenRect.TopLeft, true, true);
            sgc.LineTo(screenRect.TopRight, true, false);
            sgc.LineTo(screenRect.BottomRight, true, false);
            sgc.LineTo(screenRect.BottomLeft, true, false);
        }
        myPathGeometry.Freeze();

        drawingContext.DrawGeometry(null, _pen, myPathGeometry);
    }
}
