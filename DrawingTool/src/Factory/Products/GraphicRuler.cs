/*
 * Implements a ruler: a line between StartPoint and EndPoint, stored in physical coordinates,
 * drawn in screen coordinates and labelled at its midpoint with its length through StringFormat.
 * Selection shows two handles at the ends. GetHitTestResult reports handle 0 or 1, -1 for the line
 * body and -2 for a miss. MoveHandler uses that id to shift one end or the whole line, clamping
 * into the physical area and abandoning the move when CanMove rejects the resulting screen
 * geometry. IntersectsWith tests the segment against a rect using segment-crossing math.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Share;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicRuler : GraphicROIBase, IRelativeGraphic
{
    public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register(nameof(StartPoint), typeof(Point), typeof(GraphicRuler),
                new PropertyMetadata(new Point(), StartPointPropertyChangedCallback));
    public Point StartPoint
    {
        get => (Point)GetValue(StartPointProperty);
        set => SetValue(StartPointProperty, value);
    }
    private static void StartPointPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicRuler)?.Draw();
    }

    public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register(nameof(EndPoint), typeof(Point), typeof(GraphicRuler),
                new PropertyMetadata(new Point(), EndPointPropertyChangedCallback));
    public Point EndPoint
    {
        get => (Point)GetValue(EndPointProperty);
        set => SetValue(EndPointProperty, value);
    }
    private static void EndPointPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicRuler)?.Draw();
    }

    /// <summary>
    /// Composite format that takes the length as argument 0; the default prints it rounded to a
    /// whole number followed by " um".
    /// </summary>
    public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(nameof(StringFormat), typeof(string), typeof(GraphicRuler),
                new PropertyMetadata("{0:0} um", StringFormatPropertyChanged));
    public string StringFormat
    {
        get => (string)GetValue(StringFormatProperty);
        set => SetValue(StringFormatProperty, value);
    }

    private static void StringFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicRuler)?.Draw();
    }

    protected override IEnumerable<Point> GetHandlerPoints()
    {
        return new Point[] {StartPoint, EndPoint };
    }

    protected override void DrawROI(DrawingContext drawingContext)
    {
        drawingContext.DrawGeometry(DrawFill, DrawPen, GetAcutalGeomety(StartPoint, EndPoint));
    }

    /// <summary>
    /// Converts both ends to screen points and builds a frozen, open two-point figure. The result
    /// feeds both drawing and the CanMove check, so that check always sees screen coordinates.
    /// </summary>
    Geometry GetAcutalGeomety(Point p1,Point p2)
    {
        var start = Coordinate.GetScreenPointFromPhysical(p1);
        var end = Coordinate.GetScreenPointFromPhysical(p2);
        StreamGeometry shape = new StreamGeometry();
        using (StreamGeometryContext ctx = shape.Open())
        {
            ctx.BeginFigure(start, true, false);
            ctx.LineTo(end, true, false);
        }
        shape.Freeze();
        return shape;
    }

    /// <summary>
    /// r is compared with the physical end points directly, so it must be in physical coordinates;
    /// an end inside r skips the edge tests.
    /// </summary>
    public override bool IntersectsWith(Rect r)
    {
        if (r.Contains(StartPoint) || r.Contains(EndPoint))
            return true;
        return LineIntersectsRect(StartPoint, EndPoint, r);
    }

    bool LineIntersectsLine(Point l1p1, Point l1p2, Point l2p1, Point l2p2)
    {
        // Solves l1p1 + r (l1p2 - l1p1) = l2p1 + s (l2p2 - l2p1). d is the cross product of the
        // two directions and is zero for parallel or collinear segments, which count as not
        // crossing. Both r and s within 0..1 means the crossing lies on both segments. Example:
        // (0,0)-(2,2) against (0,2)-(2,0) gives q = -4, d = -8, r = 0.5, then s = 0.5, so the
        // result is true.
        var q = (l1p1.Y - l2p1.Y) * (l2p2.X - l2p1.X) - (l1p1.X - l2p1.X) * (l2p2.Y - l2p1.Y);
        var d = (l1p2.X - l1p1.X) * (l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y) * (l2p2.X - l2p1.X);

        if (d == 0)
        {
            return false;
        }

        var r = q / d;

        q = (l1p1.Y - l2p1.Y) * (l1p2.X - l1p1.X) - (l1p1.X - l2p1.X) * (l1p2.Y - l1p1.Y);
        var s = q / d;

        if (r < 0 || r > 1 || s < 0 || s > 1)
        {
            return false;
        }
        return true;
    }
    bool LineIntersectsRect(Point p1, Point p2, Rect r)
    {
        // Tests the top, right, bottom and left edges in turn; the last clause covers a segment
        // lying wholly inside r, which crosses no edge.
        return LineIntersectsLine(p1, p2, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y)) ||
               LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height)) ||
               LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height)) ||
               LineIntersectsLine(p1, p2, new Point(r.X, r.Y + r.Height), new Point(r.X, r.Y)) ||
               r.Contains(p1) && r.Contains(p2); // inside the rect, both ends in the rect
    }

    protected override void DrawRender(DrawingContext drawingContext)
    {
        // Euclidean distance in physical units. From (0,0) to (30,40) it is 50, printed as "50 um"
        // with the default format at the midpoint (15,20).
        var physicsLength = Math.Abs((EndPoint - StartPoint).Length);
        var formatText = new FormattedText(
            string.Format(StringFormat, physicsLength) ?? "",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Segoe UI"),
            16,
            DrawStroke
            );

        var physicsRenderPoint = new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);

        var renderPoint = Coordinate.GetScreenPointFromPhysical(physicsRenderPoint);
        var screenRect = Coordinate.GetScreenRectFromPhysical(Coordinate.PhysicalRect);

        // The text starts at the midpoint and flips left or up only when it would run past the
        // right or bottom screen edge of the physical rect.
        if (renderPoint.X + formatText.Width > screenRect.Right)
        {
            renderPoint.X -= formatText.Width;
        }
        if (renderPoint.Y + formatText.Height > screenRect.Bottom)
        {
            renderPoint.Y -= formatText.Height;
        }
        drawingContext.DrawText(formatText, renderPoint);
    }

    public override int GetHitTestResult(Point pointInPhysical)
    {
        //首先将物理点转换为屏幕点,以便准确判断是否命中
        var realPoint = Coordinate.GetScreenPointFromPhysical(pointInPhysical);

        var screenP1 = Coordinate.GetScreenPointFromPhysical(StartPoint);
        var screenP2 = Coordinate.GetScreenPointFromPhysical(EndPoint);

        // Handles are 8 pixel squares centred on each end in screen space, so their size stays the
        // same at any zoom. Handle 0 is tested first and wins when both ends overlap.
        var h1 = new Rect(screenP1.X - 4, screenP1.Y - 4, handlerThumbSize, handlerThumbSize);
        var h2 = new Rect(screenP2.X - 4, screenP2.Y - 4, handlerThumbSize, handlerThumbSize);

        if (h1.Contains(realPoint))
        {
            return 0;
        }
        if (h2.Contains(realPoint))
        {
            return 1;
        }

        // The body counts as hit within an 8 pixel wide stroke around the line, 4 pixels on either
        // side.
        var tmpGeomerty = new LineGeometry(screenP1, screenP2);
        if (tmpGeomerty.StrokeContains(new Pen(Brushes.Transparent, handlerThumbSize), realPoint))
        {
            return -1;
        }

        return -2;
    }

    public override Cursor GetHandlerCursor(int handlerId)
    {
        // Both handles and the body use the move cursor; any other id gets null.
        switch (handlerId)
        {
            case -1:
            case 0:
            case 1:
                return Cursors.SizeAll;
            default:
                return null;
        }
    }

    protected override void SetContextBinding()
    {
        // Adds the ruler's own two-way bindings after the base ones for the current data context.
        base.SetContextBinding();
        this.SetBinding(StartPointProperty, null, null, BindingMode.TwoWay, null);
        this.SetBinding(EndPointProperty, null, null, BindingMode.TwoWay, null);
        this.SetBinding(StringFormatProperty, null, null, BindingMode.TwoWay, null);
    }

    public override void MoveHandler(int handlerId, Vector vector)
    {
        switch (handlerId)
        {
            case -1:
                {
                    //1. 首先看是否在physicalRect里
                    var newRect = Coordinate.CoerceRectInPhysicalArea(new Rect(ROIRect.TopLeft + vector, ROIRect.BottomRight + vector));
                    // The rect shifted by the vector is clamped into the physical area first, and
                    // the displacement it actually achieved replaces the vector, so both ends move
                    // by the same clamped amount.
                    vector = newRect.TopLeft - ROIRect.TopLeft;
                    // Each end is also clamped on its own before the screen geometry is checked; a
                    // rejected move leaves both points unchanged.
                    var tmpStart = Coordinate.CoercePointInPhysicalRect(StartPoint + vector);
                    var tmpEnd = Coordinate.CoercePointInPhysicalRect(EndPoint + vector);
                    var tmpGeomerty = GetAcutalGeomety(tmpStart, tmpEnd);

                    if (!CanMove(tmpGeomerty))
                        return;
                    StartPoint = tmpStart;
                    EndPoint = tmpEnd;
                }
                break;
            case 0:
                {
                    // Moving a single end clamps only that end and keeps the other fixed; ids
                    // other than -1, 0 and 1 fall through the switch and change nothing.
                    var tmp = Coordinate.CoercePointInPhysicalRect(StartPoint + vector);
                    var tmpGeomerty = GetAcutalGeomety(tmp, EndPoint);
                    if (!CanMove(tmpGeomerty))
                        return;
                    StartPoint = tmp;
                }
                break;
            case 1:
                {
                    var tmp = Coordinate.CoercePointInPhysicalRect(EndPoint + vector);
                    var tmpGeomerty = GetAcutalGeomety(StartPoint, tmp);
                    if (!CanMove(tmpGeomerty))
                        return;
                    EndPoint = tmp;
                }
                break;
        }

    }
}
