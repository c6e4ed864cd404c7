/*
 * Lets the user trace a freehand outline on a CanvasBase by dragging with the left button held;
 * the outline is open or closed as the constructor flag sets. MouseDown starts the shape with one
 * point and captures the mouse. While a shape exists, MouseMove samples the pointer into new
 * points, and releasing the left button ends the shape. The shape is reported as added when it has
 * more than three points; otherwise it is removed and reported as illegal.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable
namespace DrawingTool.Tools;

public class ToolPolygonArbitrary : ToolROIBase
{
    private static Cursor cursor;

    private bool _isClosed;

    private PolygonViewModel? _graphicPolygon;

    private FillRule fillRule;

    /// <summary>
    /// Screen position of the last point that was kept, used to measure how far the pointer has
    /// moved since.
    /// </summary>
    private double _lastX;
    private double _lastY;
    /// <summary>
    /// Time the last point was kept, or the start of the stroke; compared against the 300 ms pause
    /// rule in MouseMove.
    /// </summary>
    private DateTime _formerTime;

    public FillRule FillRule => fillRule;

    public bool IsClosed => this._isClosed;

    static ToolPolygonArbitrary() => cursor = new Cursor(new MemoryStream(Resources.CurPolygon));

    public ToolPolygonArbitrary(bool isClosed) => this._isClosed = isClosed;

    public ToolPolygonArbitrary(bool isClosed, FillRule fillRule)
    {
      this._isClosed = isClosed;
      this.fillRule = fillRule;
    }

    public override Cursor GetCursor() => cursor;

    public override void KeyDown(object sender, KeyEventArgs e)
    {
      if (!(sender is CanvasBase canvasBase))
        throw new ArgumentException("sender must be CanvasBase type");
      // Only the remove handler is raised here; no finish callback follows the cancel.
      if ((e.Key == Key.Escape || e.Key == Key.Delete) && this._graphicPolygon != null)
      {
        this.RemoveROIHandler?.Invoke(sender, new ROIEventArgs()
        {
          Graphic = this._graphicPolygon
        });
        this._graphicPolygon = null;
        canvasBase.ReleaseMouseCapture();
      }
      base.KeyDown(sender, e);
    }

    public override void MouseMove(object sender, MouseEventArgs e)
    {
      // Both limits are distances in screen units, not times.
      const int MIN_MOVING_DISTANCE = 10;
      const int MIN_STILL_MOVING_DISTANCE_300MS = 4;
      
      CanvasBase? canvas;
      // Without a shape in progress, or with a sender other than CanvasBase, the method returns
      // without throwing or calling the base handler.
      if (this._graphicPolygon != null && (canvas = sender as CanvasBase) != null)
      {
        var now = DateTime.Now;
        Point screenPoint = e.GetPosition(canvas);

        // Distance is measured in screen coordinates, while the stored point is converted to
        // physical coordinates and clamped into the physical rectangle.
        var distance = Math.Sqrt(Math.Pow(screenPoint.X - _lastX, 2) + Math.Pow(screenPoint.Y - _lastY, 2));

        Point physicalPoint = canvas.Coordinate.GetPhysicalPointFromScreen(screenPoint);
        physicalPoint = canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint);

        // A point is kept after a move of at least 10 units, or at least 4 units once more than
        // 300 ms have passed since the last kept point. Example: a 6 unit move 100 ms later is
        // skipped; after 350 ms it is kept.
        if((now - _formerTime).TotalMilliseconds > 300 && distance >= MIN_STILL_MOVING_DISTANCE_300MS
                || distance >= MIN_MOVING_DISTANCE)
        {
          _graphicPolygon.Points.Add(physicalPoint);

          _lastX = screenPoint.X;
          _lastY = screenPoint.Y;
          _formerTime = now;
        }
      }
      else
        return;
      base.MouseMove(sender, e);
    }

    public override void MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (!(sender is CanvasBase canvas))
        throw new ArgumentException("sender must be CanvasBase type");
      if (e.ChangedButton == MouseButton.Left)
      {
        Point screenPoint = e.GetPosition(canvas);
        Point physicalPoint = canvas.Coordinate.GetPhysicalPointFromScreen(screenPoint);
        if (this._graphicPolygon == null)
        {
          if (!canvas.Coordinate.PhysicalRect.Contains(physicalPoint))
            return;
          this._graphicPolygon = new PolygonViewModel(this._isClosed, this.fillRule);
          this._graphicPolygon.AddPoint(canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint));
          this.AddROIHandler?.Invoke(sender, new ROIEventArgs()
          {
            Graphic = this._graphicPolygon
          });
          canvas.CaptureMouse();
          // Starts the pause timer and the distance for the first sampled move.
          _formerTime = DateTime.Now;
          _lastX = screenPoint.X;
          _lastY = screenPoint.Y;
        }
        else
          this._graphicPolygon.AddPoint(canvas.Coordinate.CoercePointInPhysicalRect(physicalPoint));
      }
      base.MouseDown(sender, e);
    }

    public override void MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (!(sender is CanvasBase canvasBase))
        throw new ArgumentException("sender must be CanvasBase type");
      if (e.ChangedButton == MouseButton.Left && this._graphicPolygon != null)
      {
        // Capture is released first, whether the shape is accepted or not.
        canvasBase.ReleaseMouseCapture();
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
      }
      base.MouseUp(sender, e);
    }

    protected override bool Islegal(
      GraphicViewModelBase viewModelBase,
      CanvasBase canvasBase)
    {
      // Counts the points of the shape in progress and needs at least four, such as a press plus
      // three kept moves.
      return this._graphicPolygon!.Points.Count > 3;
    }
}
