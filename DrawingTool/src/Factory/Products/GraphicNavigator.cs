/*
 * Draws a small overview of the image in a corner of the canvas. It draws an outline sized to the
 * image's aspect ratio and, inside it, a second rectangle marking the part of the image currently
 * shown. Each OnDraw first computes the thumbnail and viewport sizes from the coordinate state and
 * then places them by Placement, so every redraw follows the current zoom and pan. The element
 * takes no mouse input.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicNavigator : GraphicROIBase, IRelativeGraphic
{
    public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register(
        nameof(Placement), typeof(RelativePlacement), typeof(GraphicNavigator),
        new PropertyMetadata(RelativePlacement.TopLeft, PlacementPropertyChangedCallback));

    /// <summary>
    /// Length of the thumbnail's longer side, in screen units.
    /// </summary>
    private const double MaxSize = 100;
    private Size _thumbnailSize;
    /// <summary>
    /// Offset and size of the visible area inside the thumbnail, relative to the thumbnail's
    /// top-left corner; OnDraw adds _startPoint to place it on screen.
    /// </summary>
    private Rect _viewportRect;
    private Point _startPoint;
    private Pen _pen;

    public RelativePlacement Placement
    {
        get => (RelativePlacement)GetValue(PlacementProperty);
        set => SetValue(PlacementProperty, value);
    }

    /// <summary>
    /// Redraws at once, so a new corner takes effect without waiting for other changes.
    /// </summary>
    private static void PlacementPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as GraphicNavigator).Draw();
    }

    public GraphicNavigator()
    {
        Stroke = new SolidColorBrush(Colors.LightBlue);
        // Freezing makes the pen read-only, so the same instance is reused by every draw.
        _pen = new Pen(new SolidColorBrush(Colors.White), 1);
        _pen.Freeze();
        // With hit testing off, clicks fall through to the graphics beneath the navigator.
        IsHitTestVisible = false;
    }

    protected override void OnDraw(DrawingContext drawingContext)
    {
        if (double.IsInfinity(Coordinate.MaxScale))
        {
            return;
        }
        // Size must be calculated before position, because the right and bottom placements
        // subtract the thumbnail size.
        CalculateSize();
        CalculatePosition();
        var thumbnailPoint = new Point(_startPoint.X, _startPoint.Y);
        // The thumbnail outline uses the fixed white pen. The viewport rectangle below uses
        // DrawPen and is offset by the same start point.
        drawingContext.DrawRectangle(null, _pen, new Rect(thumbnailPoint, _thumbnailSize));
        var viewportPoint = new Point(_startPoint.X + _viewportRect.X, _startPoint.Y + _viewportRect.Y);
        drawingContext.DrawRectangle(null, DrawPen, new Rect(viewportPoint, _viewportRect.Size));
    }

    protected override void SetContextBinding()
    {
        SetBinding(PlacementProperty, null);
    }

    private void CalculatePosition()
    {
        // Each corner case ends with a start point 9 units inside that corner of SizeOnScreen.
        // Example: TopRight on an 800-wide canvas with a 100-wide thumbnail gives (800 - 100 - 9,
        // 9) = (691, 9).
        switch (Placement)
        {
            case RelativePlacement.TopLeft:
                _startPoint = Coordinate.GetScreenPointFromPhysical(Coordinate.DisplayPhysicalArea.TopLeft);
                _startPoint.X += 9;
                _startPoint.Y += 9;
                _startPoint = new Point(9, 9);
                break;
            case RelativePlacement.TopRight:
                _startPoint = Coordinate.GetScreenPointFromPhysical(Coordinate.DisplayPhysicalArea.TopRight);
                _startPoint.X -= _thumbnailSize.Width + 9;
                _startPoint.Y += 9;
                _startPoint = new Point(Coordinate.SizeOnScreen.Width - _thumbnailSize.Width - 9, 9);
                break;
            case RelativePlacement.BottomLeft:
                _startPoint = Coordinate.GetScreenPointFromPhysical(Coordinate.DisplayPhysicalArea.BottomLeft);
                _startPoint.X += 9;
                _startPoint.Y -= _thumbnailSize.Height + 9;
                _startPoint = new Point(9, Coordinate.SizeOnScreen.Height - _thumbnailSize.Height - 9);
                break;
            case RelativePlacement.BottomRight:
                _startPoint = Coordinate.GetScreenPointFromPhysical(Coordinate.DisplayPhysicalArea.BottomRight);
                _startPoint.X -= _thumbnailSize.Width + 9;
                _startPoint.Y -= _thumbnailSize.Height + 9;
                _startPoint = new Point(Coordinate.SizeOnScreen.Width - _thumbnailSize.Width - 9, Coordinate.SizeOnScreen.Height - _thumbnailSize.Height - 9);
                break;
            case RelativePlacement.BottomOutside:
                // Below the displayed image, aligned with its left edge, but kept on the canvas.
                var imageOnScreen = Coordinate.GetScreenRectFromPhysical(Coordinate.PhysicalRect);
                // Example: an image bottom at 500 on a 600-high canvas with a 50-high thumbnail
                // gives Y = min(509, 541) = 509. An image bottom at 560 is clamped to 541.
                _startPoint = new Point(Math.Max(imageOnScreen.Left, 9), Math.Min(imageOnScreen.Bottom + 9, Coordinate.SizeOnScreen.Height - _thumbnailSize.Height - 9));
                break;
        }
    }

    private void CalculateSize()
    {
        // The longer side of PixelSize becomes MaxSize and the other side is scaled by the aspect
        // ratio, so 4000x2000 gives 100x50. A square image takes the else branch and gives
        // 100x100. A zero width and height yield NaN.
        var physicalSize = Coordinate.PixelSize;
        if (physicalSize.Width > physicalSize.Height)
        {
            _thumbnailSize.Width = MaxSize;
            _thumbnailSize.Height = physicalSize.Height / physicalSize.Width * MaxSize;
        }
        else
        {
            _thumbnailSize.Height = MaxSize;
            _thumbnailSize.Width = physicalSize.Width / physicalSize.Height * MaxSize;
        }

        // Both corners of the visible area pass through CoercePointInPhysicalRect. Each edge is
        // then expressed as a fraction of PhysicalRect and scaled to the thumbnail. Example:
        // PhysicalRect (0,0,4000,2000), visible area (1000,500)-(3000,1500) and a 100x50 thumbnail
        // give a viewport at (25, 12.5) sized 50x25.
        var leftTop = Coordinate.CoercePointInPhysicalRect(Coordinate.DisplayPhysicalArea.TopLeft);
        var rightBottom = Coordinate.CoercePointInPhysicalRect(Coordinate.DisplayPhysicalArea.BottomRight);
        _viewportRect.X = (leftTop.X - Coordinate.PhysicalRect.X) / Coordinate.PhysicalRect.Width * _thumbnailSize.Width;
        _viewportRect.Y = (leftTop.Y - Coordinate.PhysicalRect.Y) / Coordinate.PhysicalRect.Height * _thumbnailSize.Height;
        _viewportRect.Width = (rightBottom.X - leftTop.X) / Coordinate.PhysicalRect.Width * _thumbnailSize.Width;
        _viewportRect.Height = (rightBottom.Y - leftTop.Y) / Coordinate.PhysicalRect.Height * _thumbnailSize.Height;
    }
}
