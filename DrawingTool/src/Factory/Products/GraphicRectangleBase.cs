/*
 * Holds the shared behaviour of rectangle-shaped regions whose bounds are Rect in physical
 * coordinates, redrawn whenever Rect changes. GetHandlerPoints lays out eight handles: corners 0
 * to 3 run clockwise from the top-left, and midpoints 4 to 7 sit on the top, bottom, left and
 * right edges. The same ids drive cursors and resizing. A drag must begin with InitResize, which
 * copies the four corners into fields. Each MoveHandler call then moves a tracked corner, builds
 * the new Rect from it and a fixed opposite corner, and commits only if CanMove accepts the
 * geometry. Subclasses supply the geometry and the body hit test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public abstract class GraphicRectangleBase : GraphicROIBase
{
    public static readonly DependencyProperty RectProperty = DependencyProperty.Register(
        nameof(Rect), typeof(Rect), typeof(GraphicRectangleBase),
        new PropertyMetadata(default(Rect), RectPropertyChangedCallback));

    public Rect Rect
    {
        get => (Rect)GetValue(RectProperty);
        set => SetValue(RectProperty, value);
    }

    protected abstract int GetBodyHitTestResult(Point pointInPhysical);

    protected abstract Geometry GetGeometry(Rect rect);

    private static void RectPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var recGraphic = d as GraphicRectangleBase;
        recGraphic.Draw();
    }

    /// <summary>
    /// Handles are tested before the body, so a point on a handle that also lies inside the
    /// rectangle is reported as that handle.
    /// </summary>
    public override int GetHitTestResult(Point pointInPhysical)
    {
        int i = GetHandlerHitTestResult(pointInPhysical);
        if (i != -2)
        {
            return i;
        }
        i = GetBodyHitTestResult(pointInPhysical);
        return i;
    }

    /// <summary>
    /// Each handle square is built in screen space, offset by 4 and handlerThumbSize wide, then
    /// mapped back to physical units. This keeps the clickable area the same size on screen at any
    /// zoom. The first matching index wins, and -2 means no handle.
    /// </summary>
    protected virtual int GetHandlerHitTestResult(Point pointInPhysical)
    {
        var handlerRects = GetHandlerPoints()
            .Select(h => Coordinate.GetScreenPointFromPhysical(h))
            .Select(h => Coordinate.GetPhysicalRectFromScreen(new Rect(h.X - 4, h.Y - 4, handlerThumbSize, handlerThumbSize)))
            .ToArray();
        for (int i = 0; i < handlerRects.Length; i++)
        {
            if (handlerRects[i].Contains(pointInPhysical))
            {
                return i;
            }
        }
        return -2;
    }

    /// <summary>
    /// Corners tracked during a drag and set by InitResize. Each handler updates only its own
    /// corner, so these fields can differ from Rect until the next InitResize.
    /// </summary>
    private Point _topLeft;
    private Point _topRight;
    private Point _bottomLeft;
    private Point _bottomRight;
    private Rect _initResizeRect;

    /// <summary>
    /// Must run at the start of each drag, because both MoveHandler overloads read these corners,
    /// which are (0,0) before the first call.
    /// </summary>
    protected override void InitResize()
    {
        _topLeft = Rect.TopLeft;
        _topRight = Rect.TopRight;
        _bottomLeft = Rect.BottomLeft;
        _bottomRight = Rect.BottomRight;
        _initResizeRect = Rect;
    }

    /// <summary>
    /// The vector is added to a tracked corner, not to Rect, and is stored back on success, so
    /// vectors accumulate across calls and a step refused by CanMove is dropped. The tracked corner
    /// keeps the uncoerced sum while Rect gets the coerced rectangle. Rect(Point, Point) accepts
    /// any two opposite corners, so dragging past the far side flips the shape. Example: _topLeft
    /// (10,10), _bottomRight (50,40) and vector (60,0) on handle 0 give Rect (50,10)-(70,40).
    /// </summary>
    public override void MoveHandler(int handlerId, Vector vector)
    {
        switch (handlerId)
        {
            // Both stored corners shift together, so the rectangle moves without resizing.
            case -1:
                {
                    var topLeft = _topLeft + vector;
                    var bottomRight = _bottomRight + vector;
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(topLeft, bottomRight));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _topLeft = topLeft;
                        _bottomRight = bottomRight;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 0:
                {
                    var point = _topLeft + vector;
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(point, _bottomRight));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _topLeft = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            // The top-right corner pairs with the tracked bottom-left, not with Rect, as its fixed
            // opposite.
            case 1:
                {
                    var point = _topRight + vector;
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(point, _bottomLeft));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _topRight = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 2:
                {
                    var point = _bottomRight + vector;
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(_topLeft, point));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomRight = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 3:
                {
                    var point = _bottomLeft + vector;
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(_topRight, point));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomLeft = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            // Edge handles change one coordinate only: 4 moves the top by vector.Y, 5 the bottom,
            // 6 the left edge by vector.X and 7 the right edge, each against the opposite tracked
            // corner.
            case 4:
                {
                    var point = new Point(_topLeft.X, _topLeft.Y + vector.Y);
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(point, _bottomRight));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _topLeft = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 5:
                {
                    var point = new Point(_bottomRight.X, _bottomRight.Y + vector.Y);
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(_topLeft, point));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomRight = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 6:
                {
                    var point = new Point(_topLeft.X + vector.X, _topLeft.Y);
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(point, _bottomRight));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _topLeft = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            case 7:
                {
                    var point = new Point(_bottomRight.X + vector.X, _bottomRight.Y);
                    var rect = Coordinate.CoerceRectInPhysicalArea(new Rect(_topLeft, point));
                    var geometry = GetGeometry(rect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomRight = point;
                        Rect = rect;
                        Draw();
                    }
                    break;
                }
            // Any other id, including -2 for no hit, throws.
            default:
                throw new ArgumentException("Handler id should be -1~7");
        }
    }

    /// <summary>
    /// Resizes from a corner while keeping the aspect ratio k = width / height of the tracked
    /// corners. Here point is an absolute physical position, not a step. k becomes infinite or NaN
    /// when the tracked height is zero.
    /// </summary>
    public override void MoveHandler(int handlerId, Point point)
    {
        var k = (_bottomRight.X - _topLeft.X) / (_bottomRight.Y - _topLeft.Y);
        switch (handlerId)
        {
            case 0:
                {
                    // Each corner case measures from its fixed opposite corner, and whichever
                    // distance reaches further relative to k sets both distances.
                    var distanceX = _bottomRight.X - point.X;
                    var distanceY = _bottomRight.Y - point.Y;
                    if (distanceX > distanceY * k)
                    {
                        distanceY = distanceX / k;
                    }
                    else
                    {
                        distanceX = distanceY * k;
                    }
                    var newTopLeft = new Point(_bottomRight.X - distanceX, _bottomRight.Y - distanceY);
                    var newRect = new Rect(newTopLeft, _bottomRight);
                    // A result reaching outside PhysicalRect is refused rather than coerced, which
                    // keeps the ratio exact.
                    if (!Coordinate.PhysicalRect.Contains(newRect))
                    {
                        break;
                    }
                    var geometry = GetGeometry(newRect);
                    if (CanMove(geometry, 20))
                    {
                        _topLeft = newTopLeft;
                        Rect = newRect;
                        Draw();
                    }
                    break;
                }
            case 1:
                {
                    var distanceX = point.X - _bottomLeft.X;
                    var distanceY = _bottomLeft.Y - point.Y;
                    if (distanceX > distanceY * k)
                    {
                        distanceY = distanceX / k;
                    }
                    else
                    {
                        distanceX = distanceY * k;
                    }
                    var newTopRight = new Point(_bottomLeft.X + distanceX, _bottomLeft.Y - distanceY);
                    var newRect = new Rect(newTopRight, _bottomLeft);
                    if (!Coordinate.PhysicalRect.Contains(newRect))
                    {
                        break;
                    }
                    var geometry = GetGeometry(newRect);
                    if (CanMove(geometry, 20))
                    {
                        _topRight = newTopRight;
                        Rect = newRect;
                        Draw();
                    }
                    break;
                }
            case 2:
                {
                    var distanceX = point.X - _topLeft.X;
                    var distanceY = point.Y - _topLeft.Y;
                    // Example: _topLeft (0,0), _bottomRight (40,20), so k = 2, and point (50,30).
                    // Then 30 * 2 = 60 is not below 50, so distanceX becomes 60 and the new corner
                    // is (60,30).
                    if (distanceX > distanceY * k)
                    {
                        distanceY = distanceX / k;
                    }
                    else
                    {
                        distanceX = distanceY * k;
                    }
                    var newBottomRight = new Point(_topLeft.X + distanceX, _topLeft.Y + distanceY);
                    var newRect = new Rect(_topLeft, newBottomRight);
                    if (!Coordinate.PhysicalRect.Contains(newRect))
                    {
                        break;
                    }
                    var geometry = GetGeometry(newRect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomRight = newBottomRight;
                        Rect = newRect;
                        Draw();
                    }
                    break;
                }
            case 3:
                {
                    var distanceX = _topRight.X - point.X;
                    var distanceY = point.Y - _topRight.Y;
                    if (distanceX > distanceY * k)
                    {
                        distanceY = distanceX / k;
                    }
                    else
                    {
                        distanceX = distanceY * k;
                    }
                    var newBottomLeft = new Point(_topRight.X - distanceX, _topRight.Y + distanceY);
                    var newRect = new Rect(_topRight, newBottomLeft);
                    if (!Coordinate.PhysicalRect.Contains(newRect))
                    {
                        break;
                    }
                    var geometry = GetGeometry(newRect);
                    if (CanMove(geometry, 20))
                    {
                        _bottomLeft = newBottomLeft;
                        Rect = newRect;
                        Draw();
                    }
                    break;
                }
            default:
                // Edge handles and whole-body moves are not handled by this overload and throw.
                throw new ArgumentException("Handler id should be 0~3");
        }
    }

    public override Cursor GetHandlerCursor(int handlerId)
    {
        // Corners 0 and 2 lie on the top-left to bottom-right diagonal and 1 and 3 on the other.
        // Handles 4 and 5 move vertically and 6 and 7 horizontally. Other ids, such as -2, give
        // null.
        switch (handlerId)
        {
            case -1:
                return Cursors.SizeAll;
            case 0:
                return Cursors.SizeNWSE;
            case 1:
                return Cursors.SizeNESW;
            case 2:
                return Cursors.SizeNWSE;
            case 3:
                return Cursors.SizeNESW;
            case 4:
                return Cursors.SizeNS;
            case 5:
                return Cursors.SizeNS;
            case 6:
                return Cursors.SizeWE;
            case 7:
                return Cursors.SizeWE;
            default:
                return null;
        }
    }

    protected override IEnumerable<Point> GetHandlerPoints()
    {
        // The list order defines the handler ids used by hit testing, cursors and MoveHandler, so
        // reordering it changes every handle's meaning.
        var points = new List<Point>();
        points.Add(Rect.TopLeft);
        points.Add(Rect.TopRight);
        points.Add(Rect.BottomRight);
        points.Add(Rect.BottomLeft);
        points.Add(new Point((Rect.Right + Rect.Left) / 2, Rect.Top));
        points.Add(new Point((Rect.Right + Rect.Left) / 2, Rect.Bottom));
        points.Add(new Point(Rect.Left, (Rect.Bottom + Rect.Top) / 2));
        points.Add(new Point(Rect.Right, (Rect.Bottom + Rect.Top) / 2));
        return points;
    }

    protected override void SetContextBinding()
    {
        base.SetContextBinding();
        SetBinding(RectProperty, null);
    }
}
