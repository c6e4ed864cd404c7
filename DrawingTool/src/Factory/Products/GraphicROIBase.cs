/*
 * Provides the shared base for region-of-interest graphics. It supplies WPF dependency properties
 * for stroke, fill, selection, visibility, label text and bounds, a fixed drawing order, and hooks
 * that concrete shapes override. Property changes turn brushes into frozen drawing resources
 * (DrawPen, DrawStroke, DrawFill) and call Draw, whose OnDraw paints selection handles, then
 * either an "# Id" label or the Description, then the shape from DrawROI. StartResize and
 * EndResize bracket a resize so InitResize and ExitResize run once each, and SetContextBinding
 * wires the properties to either an ROI or a relative-line view model.
 */
using DrawingTool.Factory.Material;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DrawingTool.Share;
using System.Linq;

namespace DrawingTool.Factory.Products;

public abstract class GraphicROIBase : GraphicBase
{
    /// <summary>
    /// Frozen drawing resources built from Stroke and Fill. They stay null until those properties
    /// receive a brush, and a null new value leaves the previous ones in place.
    /// </summary>
    protected Pen DrawPen;
    protected Brush DrawStroke;
    protected Brush DrawFill;

    public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(GraphicROIBase),
                new PropertyMetadata(null, StrokePropertyChangedCallback));
    public Brush Stroke
    {
        get => (Brush)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }
    private static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if(d is not GraphicROIBase graphic) return;
        if (e.NewValue is not Brush brush) return;
        // A frozen brush is shared as is. An unfrozen one is cloned so the stored copy can be
        // frozen without touching the bound brush, and later edits to that brush do not reach the
        // drawing until Stroke is set again. The pen width is always 1.
        if (brush.IsFrozen)
        {
            graphic.DrawPen = new Pen(brush, 1);
            graphic.DrawStroke = brush;
        }
        else
        {
            graphic.DrawStroke = brush.Clone(); 
            graphic.DrawPen = new Pen(graphic.DrawStroke, 1);
        }
        graphic.DrawStroke.Freeze();
        graphic.DrawPen.Freeze();
        graphic.Draw();
    }

    
    public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(GraphicROIBase),
                new PropertyMetadata(null, FillPropertyChangedCallback));
    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }
    private static void FillPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GraphicROIBase graphic) return;
        if (e.NewValue is not Brush newBrush) return;
        // Same rule as Stroke: a frozen brush is reused, otherwise a private clone is frozen.
        graphic.DrawFill = newBrush.IsFrozen ? newBrush : newBrush.Clone();
        graphic.DrawFill.Freeze();
        graphic.Draw();
    }

    public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(GraphicROIBase),
                new PropertyMetadata(false, IsSelectedChangedCallback, CoerceIsSelectedCallback));
    /// <summary>
    /// Keeps IsSelected false on any element that is not selectable, whatever value is written; an
    /// object of another type yields null.
    /// </summary>
    private static object CoerceIsSelectedCallback(DependencyObject d, object baseValue)
    {
        if (d is not GraphicROIBase s) return null;
        if (!s.IsSelectable)
            return false;
        return baseValue;
    }
    private static void IsSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GraphicROIBase s) return;
        s.Draw();
    }

    public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register(nameof(IsSelectable), typeof(bool), typeof(GraphicROIBase),
                new PropertyMetadata(true, IsSelectablePropertyChangedCallback));
    public bool IsSelectable
    {
        get => (bool)GetValue(IsSelectableProperty);
        set => SetValue(IsSelectableProperty, value);
    }
    private static void IsSelectablePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if(d is not GraphicROIBase element) return;
        // Coercion only runs when IsSelected itself is written, so turning IsSelectable off also
        // writes false here to drop a selection that already exists.
        if (!element.IsSelectable)
        {
            element.IsSelected = false;
        }
    }

    /// <summary>
    /// Bounds of the shape in physical coordinates; label placement in DrawRender and
    /// DrawDescription starts from its corners.
    /// </summary>
    public static readonly DependencyProperty ROIRectProperty =
            DependencyProperty.Register(nameof(ROIRect), typeof(Rect), typeof(GraphicROIBase), new PropertyMetadata(default(Rect)));
    public Rect ROIRect
    {
        get => (Rect) GetValue(ROIRectProperty);
        set => SetValue(ROIRectProperty, value);
    }

    public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register(nameof(Id), typeof(int), typeof(GraphicROIBase), new PropertyMetadata(default(int)));
    public int Id
    {
        get => (int)GetValue(IdProperty);
        set => SetValue(IdProperty, value);
    }

    public static readonly DependencyProperty ToolTipStringProperty =
        DependencyProperty.Register(nameof(ToolTipString),typeof(string),typeof(GraphicROIBase),new PropertyMetadata(null));
    public string ToolTipString
    {
        get => (string)GetValue(ToolTipStringProperty);
        set => SetValue(ToolTipStringProperty,value);
    }

    public static readonly DependencyProperty IsRenderShowProperty =
            DependencyProperty.Register(nameof(IsRenderShow), typeof(bool), typeof(GraphicROIBase), new PropertyMetadata(true, IsRenderShowPropertyChangedCallback));
    public bool IsRenderShow
    {
        get => (bool)GetValue(IsRenderShowProperty);
        set => SetValue(IsRenderShowProperty, value);
    }
    private static void IsRenderShowPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GraphicROIBase element) return;
        element.Draw();
    }

    public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(nameof(Description), typeof(string), typeof(GraphicROIBase),
                new PropertyMetadata(DescriptionChangedCallback));
    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    private static void DescriptionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var s = (GraphicROIBase) d;
        // A null Description switches the label back to the default "# Id" text; any other value
        // is drawn instead.
        s.isDefaultRender = s.Description == null;
        s.Draw();
    }

    public bool IsSelected
    {
        get => (bool) GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }
    

    /***********************************************************/
    protected override void OnDraw(DrawingContext drawingContext)
    {
        // Handles are painted first and the shape last, so the shape's outline sits on top of the
        // handle squares and the label.
        if(IsSelected)
            DrawHandler(drawingContext);
        if (IsRenderShow)
        {
            if (isDefaultRender)
                DrawRender(drawingContext);
            else 
                DrawDescription(drawingContext);
        }
        DrawROI(drawingContext);
    }

    protected virtual IEnumerable<Point> GetHandlerPoints() => null;

    protected virtual void DrawHandler(DrawingContext drawingContext)
    {
        var screenHandlerPoints = GetHandlerPoints();
        // Shapes without handlers return null from GetHandlerPoints, which skips the loop.
        if (screenHandlerPoints == null || screenHandlerPoints.Count() == 0)
            return;
        foreach (var point in screenHandlerPoints)
        {
            var p = Coordinate.GetScreenPointFromPhysical(point);
            // Each handle is a handlerThumbSize square filled with the stroke brush and no pen,
            // offset by half its size (4) so it is centred on the converted point.
            drawingContext.DrawRectangle(DrawStroke, null, new Rect(p.X - 4, p.Y - 4, handlerThumbSize, handlerThumbSize));
        }
    }

    protected virtual void DrawRender(DrawingContext drawingContext)
    {
        // The text uses the pen's brush, so before any Stroke is set the text brush is null.
        var formatText = new FormattedText(
            $"# {Id}",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Segoe UI"),
            12,
            DrawPen?.Brush
        );

        var physicsTopLeft = Coordinate.GetScreenPointFromPhysical(Coordinate.PhysicalRect.TopLeft);
        var renderPoint = Coordinate.GetScreenPointFromPhysical(ROIRect.TopLeft);

        // The label prefers the space up and to the left of the ROI's top-left corner. It moves
        // left only if its width plus a 4 pixel gap fits between the physical area's left edge and
        // the ROI, and up only if its height fits. Example: ROI corner at screen (100, 50), area
        // corner at (0, 0), text 30 by 16: 100 - 0 - 30 - 4 = 66 > 0 gives X 66, and 50 - 0 - 16 =
        // 34 > 0 gives Y 34.
        if (renderPoint.X - physicsTopLeft.X - formatText.Width - 4 > 0)
        {
            renderPoint.X -= formatText.Width + 4;
        }
        if (renderPoint.Y - physicsTopLeft.Y - formatText.Height > 0)
        {
            renderPoint.Y -= formatText.Height;
        }

        // The chosen point is checked again in physical space. A negative X moves the label 4
        // pixels right of the ROI's top-right corner, and a negative Y anchors it to the ROI's
        // bottom edge, lifted by the text height.
        var tmp = Coordinate.GetPhysicalPointFromScreen(renderPoint);
        if (tmp.X < 0)
        {
            renderPoint = Coordinate.GetScreenPointFromPhysical(ROIRect.TopRight);
            renderPoint.X += 4;
        }

        if (tmp.Y < 0)
        {
            renderPoint.Y = Coordinate.GetScreenPointFromPhysical(ROIRect.BottomLeft).Y;
            renderPoint.Y -= formatText.Height;
        }

        drawingContext.DrawText(formatText, renderPoint);
    }

    protected virtual void DrawDescription(DrawingContext drawingContext)
    {
        // Same placement as DrawRender, but the text is the Description and its brush is
        // DrawStroke.
        var formatText = new FormattedText(
            Description,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Segoe UI"),
            12,
            DrawStroke
        );

        var physicsTopLeft = Coordinate.GetScreenPointFromPhysical(Coordinate.PhysicalRect.TopLeft);
        var renderPoint = Coordinate.GetScreenPointFromPhysical(ROIRect.TopLeft);

        if (renderPoint.X - physicsTopLeft.X - formatText.Width - 4 > 0)
        {
            renderPoint.X -= formatText.Width + 4;
        }
        if (renderPoint.Y - physicsTopLeft.Y - formatText.Height > 0)
        {
            renderPoint.Y -= formatText.Height;
        }

        var tmp = Coordinate.GetPhysicalPointFromScreen(renderPoint);
        if (tmp.X < 0)
        {
            renderPoint = Coordinate.GetScreenPointFromPhysical(ROIRect.TopRight);
            renderPoint.X += 4;
        }

        if (tmp.Y < 0)
        {
            renderPoint.Y = Coordinate.GetScreenPointFromPhysical(ROIRect.BottomLeft).Y;
            renderPoint.Y -= formatText.Height;
        }
        drawingContext.DrawText(formatText, renderPoint);
    }
    
    protected virtual void DrawROI(DrawingContext drawingContext) { }

    /// <summary>
    /// Hit-test codes shared with the overrides: -2 means no hit, which is all this base reports.
    /// </summary>
    public virtual int GetHitTestResult(Point pointInPhysical)
    {
        return -2;
    }
    
    /// <summary>
    /// Both overloads do nothing here. Overrides receive the handler id returned by
    /// GetHitTestResult together with either an offset or a target point.
    /// </summary>
    public virtual void MoveHandler(int handlerId, Vector vector) { }

    public virtual void MoveHandler(int handlerId, Point point) { }
    
    public virtual Cursor GetHandlerCursor(int handlerId)
    {
        return null;
    }

    /// <summary>
    /// The _isResizing flag makes repeated StartResize calls run InitResize only once, and
    /// EndResize calls ExitResize only after a matching start.
    /// </summary>
    public void StartResize()
    {
        if (!_isResizing)
        {
            _isResizing = true;
            InitResize();
        }
    }
    protected virtual void InitResize()
    {
        
    }

    public void EndResize()
    {
        if (_isResizing)
        {
            _isResizing = false;
            ExitResize();
        }
    }
    protected virtual void ExitResize()
    {
        
    }

    /// <summary>
    /// Base shapes report no overlap with the given rect; overrides decide in their own coordinate
    /// space.
    /// </summary>
    public virtual bool IntersectsWith(Rect r)
    {
        return false;
    }

    protected bool isDefaultRender = true;

    /// <summary>
    /// Handle edge length in screen pixels; the hard-coded 4 offsets elsewhere are half of it.
    /// </summary>
    protected const int handlerThumbSize = 8;

    protected bool _isResizing;

    protected GraphicROIBase() : base() { }

    protected override void SetContextBinding()
    {
        // ROI view models bind every property, with selection, visibility, description and the
        // brushes two-way. A relative-line view model binds only stroke, selection and ROIRect,
        // the last taken from its OccupationRect member. Any other data context leaves the
        // properties unbound.
        if (DataContext is ROIViewModelBase viewModel)
        {
            this.SetBinding(IdProperty, null, null, BindingMode.Default, null);
            this.SetBinding(ROIRectProperty, null, null, BindingMode.Default, null);
            this.SetBinding(ToolTipStringProperty,null,null,BindingMode.Default,null);
            this.SetBinding(IsSelectableProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(IsSelectedProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(IsRenderShowProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(DescriptionProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(FillProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(StrokeProperty, null, null, BindingMode.TwoWay, null);
        }
        else if (DataContext is GraphicRelativeLineViewModelBase line)
        {
            this.SetBinding(StrokeProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(IsSelectedProperty, null, null, BindingMode.TwoWay, null);
            this.SetBinding(ROIRectProperty, null, nameof(line.OccupationRect), BindingMode.TwoWay, null);
        }
    }

    protected virtual bool CanMove(Rect r,double minsize = 8)
    {
        // The visible screen area is turned into a physical rect so that the test against r
        // happens in one coordinate space.
        var tmp = Coordinate.GetPhysicalRectFromScreen(new Rect(Coordinate.SizeOnScreen));
        return r.Isintersect(tmp, 8);
    }

    protected virtual bool CanMove(Geometry testgeometry, double minsize = 20)
    {
        // This overload works in screen coordinates. A geometry fully inside the visible area may
        // always move; otherwise Isintersect with minsize decides.
        var rectScreen = new RectangleGeometry(new Rect(Coordinate.SizeOnScreen));
        if (rectScreen.FillContains(testgeometry, 0, ToleranceType.Absolute))
            return true;
        return testgeometry.Isintersect(rectScreen, minsize);
    }
}
