/*
 * A WPF canvas for region-of-interest graphics that passes tunnelling mouse and keyboard events,
 * plus mouse leave and lost focus, to whichever tool is current. Its graphics can be hit-tested
 * only while a tool is connected. ConnectTool and DisconnectTool subscribe and unsubscribe the
 * same set of handlers, so a disconnected tool receives nothing further. A dependency property
 * controls whether losing focus deselects every ROI. Two lazy queries enumerate ROIs from the last
 * collection index to the first.
 */
using DrawingTool.Factory.Products;
using DrawingTool.Tools;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DrawingTool;

/// <summary>
/// ROI控件的画布
/// </summary>
public class ROICanvas : CanvasBase
{
    /// <summary>
    /// The deselect-on-focus-loss handler is attached here because the property's default of true
    /// never raises the changed callback. Setting the property to false later detaches this same
    /// subscription.
    /// </summary>
    public ROICanvas()
    {
        LostFocus += ROICanvas_LostFocus;
    }

    public static readonly DependencyProperty UnselectAllWhenLostFocusProperty =
        DependencyProperty.Register("UnselectAllWhenLostFocus", typeof(bool), typeof(ROICanvas), new PropertyMetadata(true, UnselectAllWhenLostFocusPropertyChangedCallback));

    public bool UnselectAllWhenLostFocus
    {
        get { return (bool)GetValue(UnselectAllWhenLostFocusProperty); }
        set { SetValue(UnselectAllWhenLostFocusProperty, value); }
    }

    /// <summary>
    /// This runs only when the value actually changes, so a new value of true means it was false
    /// before and the handler is not attached yet. That keeps at most one subscription at a time.
    /// </summary>
    private static void UnselectAllWhenLostFocusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ROICanvas canvas = d as ROICanvas;
        if ((bool)e.NewValue)
        {
            canvas.LostFocus += canvas.ROICanvas_LostFocus;
        }
        else
        {
            canvas.LostFocus -= canvas.ROICanvas_LostFocus;
        }
    }

    /// <summary>
    /// Clears selection on every ROI graphic and leaves graphics of other types as they are.
    /// </summary>
    private void ROICanvas_LostFocus(object sender, RoutedEventArgs e)
    {
        foreach (var graphic in VisualColletion)
        {
            if (graphic is GraphicROIBase roiGrphic)
            {
                roiGrphic.IsSelected = false;
            }
        }
    }

    protected override void GraphicAdding(GraphicBase graphic)
    {
        // New graphics get the same hit-test state that ConnectTool or DisconnectTool gave the
        // existing ones: clickable only while a tool is set.
        graphic.IsHitTestVisible = CurrentTool != null;
    }

    protected override void ConnectTool()
    {
        base.ConnectTool();
        this.PreviewMouseDown += DrawingCanvas_MouseDown;
        this.PreviewMouseMove += DrawingCanvas_MouseMove;
        this.PreviewMouseUp += DrawingCanvas_MouseUp;
        this.MouseLeave += DrawingCanvas_MouseLeave;
        this.PreviewMouseWheel += DrawingCanvas_MouseWheel;
        this.PreviewKeyDown += DrawingCanvas_KeyDown;
        this.PreviewKeyUp += DrawingCanvas_KeyUp;
        // Handlers on one event run in subscription order. If the constructor's deselect handler
        // is still attached from the start, ROIs are deselected before the tool hears of the focus
        // loss.
        this.LostFocus += DrawingCanvas_LostFocus;
        foreach (GraphicBase graphic in VisualColletion)
        {
            graphic.IsHitTestVisible = true;
        }
    }

    private void DrawingCanvas_LostFocus(object sender, RoutedEventArgs e)
    {
        CurrentTool?.LostedFocus(sender, e);
    }

    private void DrawingCanvas_MouseLeave(object sender, MouseEventArgs e)
    {
        CurrentTool?.MouseLeave(sender, e);
    }

    protected override void DisconnectTool()
    {
        base.DisconnectTool();
        this.PreviewMouseDown -= DrawingCanvas_MouseDown;
        this.PreviewMouseMove -= DrawingCanvas_MouseMove;
        this.PreviewMouseUp -= DrawingCanvas_MouseUp;
        this.MouseLeave -= DrawingCanvas_MouseLeave;
        this.PreviewMouseWheel -= DrawingCanvas_MouseWheel;
        this.PreviewKeyDown -= DrawingCanvas_KeyDown;
        this.PreviewKeyUp -= DrawingCanvas_KeyUp;
        this.LostFocus -= DrawingCanvas_LostFocus;
        foreach (GraphicBase graphic in VisualColletion)
        {
            graphic.IsHitTestVisible = false;
        }
    }

    private void DrawingCanvas_KeyDown(object sender, KeyEventArgs e)
    {
        CurrentTool?.KeyDown(sender, e);
    }

    private void DrawingCanvas_KeyUp(object sender, KeyEventArgs e)
    {
        CurrentTool?.KeyUp(sender, e);
    }

    private void DrawingCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        CurrentTool?.MouseWheel(sender, e);
    }

    private void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
        CurrentTool?.MouseUp(sender, e);
    }

    private void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        CurrentTool?.MouseMove(sender, e);
    }

    private void DrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Taking focus first lets the key events that follow reach this canvas. It also means a
        // later LostFocus can fire, which drives deselection and the tool's LostedFocus.
        Focus();
        CurrentTool?.MouseDown(sender, e);
    }

    /// <summary>
    /// 返回画布上所有可选择的ROI
    /// </summary>
    /// <returns></returns>
    public IEnumerable<GraphicROIBase> GetAllSelectableROI()
    {
        // Count is read once. The iterator is lazy, so the collection is read during enumeration,
        // not when this method is called, and the walk runs from the last index down to 0.
        int count = VisualColletion.Count;
        for (int i = count - 1; i >= 0; --i)
        {
            if (VisualColletion[i] is GraphicROIBase roi && roi.IsSelectable)
                yield return roi;
        }
    }

    /// <summary>
    /// 返回画布上的所有ROI
    /// </summary>
    /// <returns></returns>
    public IEnumerable<GraphicROIBase> GetAllROIs()
    {
        int count = VisualColletion.Count;
        for (int i = count - 1; i >= 0; --i)
        {
            if (VisualColletion[i] is GraphicROIBase roi)
                yield return roi;
        }
    }
}
