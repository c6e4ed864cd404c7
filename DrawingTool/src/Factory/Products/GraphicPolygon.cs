/*
 * Represents a region as a list of vertices in physical coordinates, drawn as an open polyline or
 * a closed polygon. Draw is triggered by changes to Points, to IsClosed, to FillRule, and to the
 * list's contents when the list raises collection notifications. DrawROI builds a screen-space
 * geometry and keeps it in a field that GetHitTestResult reuses for body hits. Handler ids follow
 * vertex indices, with -1 meaning the whole shape and -2 nothing. MoveHandler checks every
 * candidate shape with CanMove before changing Points.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicPolygon : GraphicROIBase
{
    public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
        nameof(Points), typeof(IList<Point>), typeof(GraphicPolygon),
        new PropertyMetadata(null, PointsPropertyChangedCallback));
    public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register(
        nameof(IsClosed), typeof(bool), typeof(GraphicPolygon),
        new PropertyMetadata(false, IsClosedPropertyChangedCallback));
    public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register(
        nameof(FillRule), typeof(FillRule), typeof(GraphicPolygon),
        new PropertyMetadata(FillRule.EvenOdd, FillRulePropertyChangedCallback));

    private static void FillRulePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicPolygon).Draw();
    }

    public FillRule FillRule
    {
        get => (FillRule)GetValue(FillRuleProperty);
        set => SetValue(FillRuleProperty, value);
    }

    private static void IsClosedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicPolygon).Draw();
    }

    public bool IsClosed
    {
        get => (bool)GetValue(IsClosedProperty);
        set => SetValue(IsClosedProperty, value);
    }

    public IList<Point> Points
    {
        get => (IList<Point>)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    /// <summary>
    /// Last geometry drawn, in screen coordinates. It stays null until DrawROI has run with
    /// non-null Points, and until then body hit tests report no hit.
    /// </summary>
    private StreamGeometry geometry;
    
    /// <summary>
    /// Moves the change subscription from the old list to the new one, so edits to a replaced list
    /// no longer redraw this graphic.
    /// </summary>
    private static void PointsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var graphic = d as GraphicPolygon;
        if (e.OldValue is INotifyCollectionChanged old)
        {
            old.CollectionChanged -= graphic.NotifyCollectionChanged_CollectionChanged;
        }
        if (e.NewValue is INotifyCollectionChanged newValue)
        {
            newValue.CollectionChanged += graphic.NotifyCollectionChanged_CollectionChanged;
        }
        graphic.Draw();
    }

    /// <summary>
    /// When Points raises collection notifications, each element assignment in MoveHandler redraws
    /// through here, once per changed vertex.
    /// </summary>
    private void NotifyCollectionChanged_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Draw();
    }

    public override Cursor GetHandlerCursor(int handlerId)
    {
        switch (handlerId)
        {
            case -2:
                return null;
            case -1:
                return Cursors.SizeAll;
        }
        // Ids 0 to Count - 1 are vertices; any other id throws.
        if (handlerId < -2 || handlerId >= Points.Count)
        {
            throw new ArgumentOutOfRangeException($"hander id is not in the range of -2 to {Points.Count - 1}");
        }

        return Cursors.Cross;
    }

    public override void MoveHandler(int handlerId, Vector vector)
    {
        switch (handlerId)
        {
            case -2:
                return;
            case -1:
                {
                    // The drag is first applied to ROIRect and coerced into the physical area, and
                    // the shift of the coerced top-left becomes the vector, so the whole shape
                    // stops together. Example: with ROIRect.Left at 10, vector.X at -30 and the
                    // coerced left at 0, vector.X becomes -10.
                    vector = Coordinate.CoerceRectInPhysicalArea(new Rect(ROIRect.TopLeft + vector, ROIRect.BottomRight + vector)).TopLeft - ROIRect.TopLeft;
                    // The moved shape is built on a copy first, and Points changes only after
                    // CanMove accepts it, so a rejected move leaves every vertex in place.
                    var localPoints = new Point[Points.Count];
                    Points.CopyTo(localPoints, 0);
                    for (int i = 0; i < localPoints.Count(); i++)
                    {
                        localPoints[i] = Coordinate.CoercePointInPhysicalRect(Points[i] + vector);
                    }
                    var geometry = GetActualGeometry(localPoints);
                    if (!CanMove(geometry, 20))
                    {
                        return;
                    }
                    for (int i = 0; i < Points.Count; i++)
                    {
                        Points[i] = Coordinate.CoercePointInPhysicalRect(Points[i] + vector);
                    }
                    return;
                }
        }
        if (handlerId < -2 || handlerId >= Points.Count)
        {
            throw new ArgumentOutOfRangeException($"hander id is not in the range of -2 to {Points.Count - 1}");
        }
        // A single vertex is tried on a copy in the same way, then written back coerced into the
        // physical rectangle.
        var point = Points[handlerId] + vector;
        var movedPoints = new Point[Points.Count];
        Points.CopyTo(movedPoints, 0);
        movedPoints[handlerId] = Coordinate.CoercePointInPhysicalRect(point);
        var movedGeometry = GetActualGeometry(movedPoints);
        if (!CanMove(movedGeometry, 20))
        {
            return;
        }
        Points[handlerId] = Coordinate.CoercePointInPhysicalRect(point);
    }

    protected override void DrawROI(DrawingContext drawingContext)
    {
        if (Points == null)
        {
            return;
        }
        geometry = (StreamGeometry)GetActualGeometry(Points);
        drawingContext.DrawGeometry(DrawFill, DrawPen, geometry);
    }

    /// <summary>
    /// Converts the given physical points to screen points. The first point starts the figure, the
    /// rest follow as straight segments, and IsClosed decides whether the last point joins back to
    /// the first. RemoveAt works on the projected list, so the caller's list is untouched. An empty
    /// list throws.
    /// </summary>
    private Geometry GetActualGeometry(IList<Point> ps)
    {
        var geometry = new StreamGeometry();
        geometry.FillRule = FillRule;
        var points = ps.Select(p => Coordinate.GetScreenPointFromPhysical(p)).ToList();
        if (points.Count <= 0)
        {
            throw new ArgumentException("The count of point can not be less than 0");
        }
        using (var context = geometry.Open())
        {
            context.BeginFigure(points[0], true, IsClosed);
            points.RemoveAt(0);
            context.PolyLineTo(points, true, true);
        }
        geometry.Freeze();
        return geometry;
    }

    protected override IEnumerable<Point> GetHandlerPoints()
    {
        return Points;
    }

    protected override void SetContextBinding()
    {
        base.SetContextBinding();
        SetBinding(PointsProperty, null);
        SetBinding(IsClosedProperty, null);
        SetBinding(FillRuleProperty, null);
    }

    /// <summary>
    /// Vertex squares are tested in screen space, offset by 4 and sized handlerThumbSize. The first
    /// match in index order wins, so overlapping vertices return the lower index. After that, the
    /// cached geometry's fill, under FillRule, decides whether the result is -1.
    /// </summary>
    public override int GetHitTestResult(Point pointInPhysical)
    {
        var pointInScreen = Coordinate.GetScreenPointFromPhysical(pointInPhysical);
        var handlerRects = GetHandlerPoints()
            .Select(p => Coordinate.GetScreenPointFromPhysical(p))
            .Select(h => new Rect(h.X - 4, h.Y - 4, handlerThumbSize, handlerThumbSize));
        int i = 0;
        foreach (var rect in handlerRects)
        {
            if (rect.Contains(pointInScreen))
            {
                return i;
            }

            i++;
        }
        if (geometry?.FillContains(pointInScreen) == true)
        {
            return -1;
        }
        return -2;
    }

    /// <summary>
    /// r is in physical coordinates, and a vertex inside r answers at once. Otherwise the
    /// screen-space shape is intersected with r mapped to screen. This also catches r lying wholly
    /// inside the polygon, or crossing an edge with no vertex inside it.
    /// </summary>
    public override bool IntersectsWith(Rect r)
    {
        bool any = Points.Any(p => r.Contains(p));
        if (any)
        {
            return any;
        }

        var geometry = Geometry.Combine(GetActualGeometry(Points), new RectangleGeometry(Coordinate.GetScreenRectFromPhysical(r)), GeometryCombineMode.Intersect, null);
        if (geometry != null)
        {
            return !geometry.Bounds.IsEmpty;
        }
        return false;
    }
}
