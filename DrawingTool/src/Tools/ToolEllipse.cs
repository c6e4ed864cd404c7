/*
 * An ellipse tool built on the rectangle-ROI tool. It supplies an ellipse cursor and tooltip,
 * creates an ellipse view model from the drag's two corner points, and rejects shapes with zero
 * width or height.
 */
using DrawingTool.Factory.Material;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DrawingTool.Properties;

namespace DrawingTool.Tools;

/// <summary>
/// 椭圆工具
/// </summary>
public class ToolEllipse : ToolRectangleROIBase
{
    static Cursor cursor;

    static ToolEllipse()
    {
        // Loaded once per type from embedded cursor bytes, so all instances and clones share one
        // Cursor.
        cursor = new Cursor(new MemoryStream(Resources.CurEllipse));
    }

    public ToolEllipse()
    {
        _descriptionToolTip = new ToolTip() { Content = "Ellipse" };
    }

    public override Cursor GetCursor()
    {
        return cursor;
    }

    protected override RectangleViewModelBase CreateNewRectangleViewModelBase(Point startPoint, Point endPoint)
    {
        // Rect(Point, Point) spans both corners whatever the drag direction. A start of (10,10)
        // and an end of (4,20) give X 4, Y 10, width 6 and height 10.
        return new EllipseViewModel() { Rect = new Rect(startPoint, endPoint) };
    }

    protected override bool Islegal(GraphicViewModelBase viewModelBase, CanvasBase c)
    {
        EllipseViewModel ellipse = viewModelBase as EllipseViewModel;
        // Start and end points that share an X or a Y, such as a click without dragging, give zero
        // width or height and fail this check.
        if (ellipse.Rect.Width == 0 ||
            ellipse.Rect.Height == 0)
            return false;
        return true;
    }
}
