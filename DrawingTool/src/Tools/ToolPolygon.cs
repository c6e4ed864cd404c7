/*
 * Lets the user draw a closed polygon region of interest on a CanvasBase, one corner per click. A
 * left click starts the shape with two copies of the first corner, and each later left click adds
 * a corner. Mouse moves keep dragging the last point to the pointer as a rubber band. A right
 * click drops that floating point, then either reports the shape as added or, with fewer than
 * three corners, removes it and reports it as illegal.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable
namespace DrawingTool.Tools;

public class ToolPolygon : ToolROIBase
{
    /// <summary>
    /// Built once from the embedded cursor resource and shared by every instance.
    /// </summary>
    private static Cursor cursor;

    /// <summary>
    /// The shape being drawn; null between shapes, which is how every handler tells whether a
    /// drawing is in progress.
    /// </summary>
    private PolygonViewModel? _graphicPolygon;

    private FillRule fillRule;

    public FillRule FillRule => fillRule;

    static ToolPolygon() => cursor = new Cursor(new MemoryStream(Resources.CurPolygon));

    /// <summary>
    /// Leaves fillRule at its default enum value, EvenOdd.
    /// </summary>
    public ToolPolygon()
    {
      _descriptionToolTip = new ToolTip { Content = "Polygon" };
    }

    public ToolPolygon(FillRule fillRule)
    {
      _descriptionToolTip = new ToolTip { Content = "Polygon" };
      this.fillRule = fillRule;
    }

    public override Cursor GetCursor() => cursor;

    public override void KeyDown(object sender, KeyEventArgs e)
    {
      if (!(sender is CanvasBase))
        throw new ArgumentException("sender must be CanvasBase type");
      // Cancelling removes the unfinished graphic and reports a remove action, then clears the
      // state and mouse capture so the next left click starts a new shape.
      if ((e.Key == Key.Escape || e.Key == Key.Delete) && this._graphicPolygon != null)
      {
        this.RemoveROIHandler?.Invoke(sender, new ROIEventArgs()
        {
          Graphic = this._graphicPolygon
        });
        this.OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs(this._graphicPolygon, GraphicActions.remove));
        this._graphicPolygon = null;
        ((CanvasBase) sender).ReleaseMouseCapture();
      }
      base.KeyDown(sender, e);
    }

    public override void MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (sender is not CanvasBase canvas)
        throw new ArgumentException("sender must be CanvasBase type");
      if (e.ChangedButton == MouseButton.Left)
      {
        Point screenPoint = e.GetPosition(canvas);
        Point physicalPoint = canvas.Coordinate.GetPhysicalPointFromScreen(screenPoint);
        if (this._graphicPolygon == null)
        {
          // Only the first corner must fall inside the physical rectangle; later clicks are
          // clamped onto it instead of being ignored.
          if (!canvas.Coordinate.PhysicalRect.Contains(physicalPoint))
            return;
          this._graphicPolygon = new PolygonViewModel(true, this.fillRule);
          Point firstCorner = canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint);
          // The point is added twice: the first copy is the fixed corner and the second is the
          // trailing point that MouseMove keeps overwriting.
          this._graphicPolygon.AddPoint(firstCorner);
          this._graphicPolygon.AddPoint(firstCorner);
          this.AddROIHandler?.Invoke(sender, new ROIEventArgs()
          {
            Graphic = this._graphicPolygon
          });
          canvas.CaptureMouse();
        }
        else
          this._graphicPolygon.AddPoint(canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint));
      }
      base.MouseDown(sender, e);
    }

    public override void MouseMove(object sender, MouseEventArgs e)
    {
      if (!(sender is CanvasBase canvas))
        throw new ArgumentException("sender must be CanvasBase type");
      if (this._graphicPolygon != null)
      {
        Point physicalPoint = canvas.Coordinate.GetPhysicalPointFromScreen(e.GetPosition(canvas));
        physicalPoint = canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint);
        // Overwrites the trailing point rather than adding one, so the preview edge follows the
        // pointer in clamped physical coordinates.
        this._graphicPolygon.Points[this._graphicPolygon.Points.Count - 1] = physicalPoint;
      }
      base.MouseMove(sender, e);
    }

    public override void MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (!(sender is CanvasBase canvasBase))
        throw new ArgumentException("sender must be CanvasBase type");
      if (e.ChangedButton == MouseButton.Right && this._graphicPolygon != null)
      {
        // Drops the trailing rubber-band point. Example: click A gives [A, A], move to B gives [A,
        // B], click gives [A, B, B], move to C gives [A, B, C]; a right click then leaves [A, B],
        // which fails the three-corner check.
        int index = this._graphicPolygon.Points.Count - 1;
        if (index >= 1)
          this._graphicPolygon.Points.RemoveAt(index);
        if (this.Islegal(this._graphicPolygon, canvasBase))
          this.OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs(this._graphicPolygon, GraphicActions.add));
        else
        {
          this.RemoveROIHandler?.Invoke(sender, new ROIEventArgs()
          {
            Graphic = this._graphicPolygon
          });
          this.OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs(this._graphicPolygon, GraphicActions.illegal));
        }
        this._graphicPolygon = null;
        canvasBase.ReleaseMouseCapture();
      }
      base.MouseUp(sender, e);
    }

    protected override bool Islegal(
      GraphicViewModelBase viewModelBase,
      CanvasBase container)
    {
      // Counts corners after the trailing point is removed, so at least three real clicks are
      // needed.
      return (viewModelBase as PolygonViewModel)!.Points.Count >= 3;
    }
}
