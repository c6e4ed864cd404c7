/*
 * Draws a scale bar over the view: a translucent rounded box holding a horizontal line with end
 * ticks and a length label such as "2 mm". On each draw, CalculateScalerLength picks a round
 * physical length near what 100 screen pixels cover and works out its screen width.
 * CalculatePosition then places the box in the corner chosen by ScalarPlacement. The order matters
 * because the right-hand corners subtract the computed width. The two steps share their results
 * through _displayLength, _format and _startPoint.
 */
using DrawingTool.Factory.Material;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DrawingTool.Factory.Products;

public class GraphicScaler : GraphicROIBase, IRelativeGraphic
{
    Brush _brush;

    /// <summary>
    /// Setting Stroke runs the base callback, which builds the frozen DrawPen used for the bar
    /// lines. The background brush is white at alpha 100 of 255 and is frozen once.
    /// </summary>
    public GraphicScaler() : base() 
    {
        Stroke = new SolidColorBrush(Colors.Black);
        _brush = new SolidColorBrush(Color.FromArgb(100, 255, 255, 255));
        _brush.Freeze();
    }

    const int ScalerHeight = 35;
    double _displayLength;
    FormattedText _format;
    Point _startPoint;
    
    /// <summary>
    /// Replaces the base drawing entirely, so no handles, label or ROI shape are drawn; nothing is
    /// drawn while MaxScale is infinite.
    /// </summary>
    protected override void OnDraw(DrawingContext drawingContext)
    {
        if (double.IsInfinity(Coordinate.MaxScale))
            return;
        CalculateScalerLength();
        CalculatePosition();
        var headingPoint = new Point(_startPoint.X, _startPoint.Y);
        var trailingPoint = new Point(headingPoint.X + _displayLength, _startPoint.Y);
        // The box is the bar width plus 6 wide and 35 high. The bar sits 3 pixels in and 24 down,
        // the ticks rise 5 pixels, and the text is centred across the box 3 pixels below its top.
        drawingContext.DrawRoundedRectangle(_brush, null, new Rect(headingPoint.X, headingPoint.Y, _displayLength + 6, ScalerHeight), 2, 2);
        headingPoint.X += 3;
        headingPoint.Y += 24;
        trailingPoint.X += 3;
        trailingPoint.Y += 24;
        drawingContext.DrawLine(DrawPen, headingPoint, trailingPoint);
        drawingContext.DrawLine(DrawPen, new Point(headingPoint.X, headingPoint.Y - 5), headingPoint);
        drawingContext.DrawLine(DrawPen, new Point(trailingPoint.X, trailingPoint.Y - 5), trailingPoint);
        var textPoint = new Point(_startPoint.X + (_displayLength + 6 - _format.Width) / 2, _startPoint.Y + 3);
        drawingContext.DrawText(_format, textPoint);
    }
    public RelativePlacement ScalarPlacement
    {
        get => (RelativePlacement)GetValue(ScalarPlacementProperty);
        set => SetValue(ScalarPlacementProperty, value);
    }

    public static readonly DependencyProperty ScalarPlacementProperty =
        DependencyProperty.Register(nameof(ScalarPlacement), 
                typeof(RelativePlacement), typeof(GraphicScaler), new PropertyMetadata(RelativePlacement.BottomLeft,ScalarPlacementPropertyChangedCallback));

    private static void ScalarPlacementPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if(d is GraphicScaler s)
        {
            s.Draw();
        }
    }
    protected override void SetContextBinding()
    {
        base.SetContextBinding();
        SetBinding(ScalarPlacementProperty,null,null,BindingMode.TwoWay,null);
    }

    private void CalculatePosition()
    {
        var placement = ScalarPlacement;
        switch (placement)
        {
            case RelativePlacement.TopLeft:
                {
                    // Placement uses the overlap of the displayed area and the physical rect,
                    // taking the larger left and top and the smaller right and bottom, then insets
                    // by 3 screen pixels.
                    var left = Math.Max(Coordinate.DisplayPhysicalArea.X, Coordinate.PhysicalRect.X);
                    var top = Math.Max(Coordinate.DisplayPhysicalArea.Y, Coordinate.PhysicalRect.Y);
                    _startPoint = Coordinate.GetScreenPointFromPhysical(new Point(left, top));
                    _startPoint.X += 3;
                    _startPoint.Y += 3;
                    break;
                }
            case RelativePlacement.TopRight:
                {
                    var right = Math.Min(Coordinate.DisplayPhysicalArea.Right, Coordinate.PhysicalRect.Right);
                    var top = Math.Max(Coordinate.DisplayPhysicalArea.Y, Coordinate.PhysicalRect.Y);
                    _startPoint = Coordinate.GetScreenPointFromPhysical(new Point(right, top));
                    // Right-side corners shift left by the box width (bar plus 6) and the 3 pixel
                    // inset.
                    _startPoint.X -= _displayLength + 9;
                    _startPoint.Y += 3;
                    break;
                }
            case RelativePlacement.BottomLeft:
                {
                    var left = Math.Max(Coordinate.DisplayPhysicalArea.X, Coordinate.PhysicalRect.X);
                    var bottom = Math.Min(Coordinate.DisplayPhysicalArea.Bottom, Coordinate.PhysicalRect.Bottom);
                    _startPoint = Coordinate.GetScreenPointFromPhysical(new Point(left, bottom));
                    _startPoint.X += 3;
                    // Bottom corners lift by the box height plus the inset.
                    _startPoint.Y -= ScalerHeight + 3;
                    break;
                }
            case RelativePlacement.BottomRight:
                {
                    var right = Math.Min(Coordinate.DisplayPhysicalArea.Right, Coordinate.PhysicalRect.Right);
                    var bottom = Math.Min(Coordinate.DisplayPhysicalArea.Bottom, Coordinate.PhysicalRect.Bottom);
                    _startPoint = Coordinate.GetScreenPointFromPhysical(new Point(right, bottom));
                    _startPoint.X -= _displayLength + 9;
                    _startPoint.Y -= ScalerHeight + 3;
                    break;
                }
            // An unknown placement keeps the previous start point.
            default:
                break;
        }
    }

    private void CalculateScalerLength()
    {
        int length;
        double factor = 1;
        string unit;
        // Physical width covered by 100 screen pixels; its power of ten and leading digit pick the
        // bar length.
        Rect unitToDevice = Coordinate.GetPhysicalRectFromScreen(new Rect(0, 0, 100, 0));
        double displayMaxDistance = unitToDevice.Width;
        int pow;
        int scalerLength;

        unit = "µm";
        pow = (int)Math.Floor(Math.Log10(displayMaxDistance));
        scalerLength = (int)(displayMaxDistance / Math.Pow(10, pow));
        // The leading digit is snapped down to 5, 2 or 1; a digit below 1 ends in an exception
        // rather than a bar.
        if (scalerLength >= 5)
        {
            scalerLength = 5;
        }
        else if (scalerLength >= 2)
        {
            scalerLength = 2;
        }
        else if (scalerLength >= 1)
        {
            scalerLength = 1;
        }
        else
        {
            throw new Exception();
        }
        // Physical units are labelled as µm and rescaled to mm at 10^3 or m at 10^6. Example: 100
        // pixels covering 3700 units gives pow 3 and digit 3, snapped to 2. The label is "2 mm"
        // and the factor 1000, so the bar spans 2000 units, about 54 pixels.
        if (pow >= 6)
        {
            unit = "m";
            length = scalerLength * (int)Math.Pow(10, pow - 6);
            factor = (int)Math.Pow(10, 6);
        }
        else if (pow >= 3)
        {
           unit = "mm";
            length = scalerLength * (int)Math.Pow(10, pow - 3);
            factor = (int)Math.Pow(10, 3);
        }
        else
        {
            length = scalerLength * (int)Math.Pow(10, pow);
        }
               // The bar's screen width comes from converting a rect of length times factor
               // physical units, starting at the displayed area's corner.
               _displayLength = Coordinate.GetScreenRectFromPhysical(new Rect(Coordinate.DisplayPhysicalArea.X, Coordinate.DisplayPhysicalArea.Y, length* factor, 0)).Width;
        _format = GetFormattedText(length.ToString() + " " + unit);
    }
    private FormattedText GetFormattedText(string text)
    {
        const double fontSize = 16;
        // Uses invariant culture and the default font family, drawn in the stroke brush at size
        // 16.
        var typeface = new Typeface(new FontFamily(), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        return new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontSize, DrawStroke);
    }
}
