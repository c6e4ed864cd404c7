/*
 * Runs a press, drag and release gesture that draws a rectangle-shaped region in physical
 * coordinates. MouseDown creates the view model through the subclass hook, announces it with
 * AddROI and captures the mouse. MouseMove stretches the shape, and MouseUp either confirms it or
 * removes it when Islegal fails. Escape or Delete cancels it during the drag. RectangleViewModel
 * is non-null only while a drag is in progress, and every handler uses it as the state flag.
 */
using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using System.Windows;
using System.Windows.Input;

namespace DrawingTool.Tools
{
    public abstract class ToolRectangleROIBase : ToolROIBase
    {
        /// <summary>
        /// Holds the shape being drawn. It is set in MouseDown and cleared on release or cancel, so
        /// it also tells the other handlers whether a drag is active.
        /// </summary>
        protected RectangleViewModelBase RectangleViewModel;

        private Point _startPoint;
        /// <summary>
        /// Holds the last in-bounds corner that MouseMove accepted.
        /// </summary>
        private Point _endPoint;

        protected abstract RectangleViewModelBase CreateNewRectangleViewModelBase(Point startPoint,Point endPoint);

        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            CanvasBase c = sender as CanvasBase;
            if (c == null) throw new ArgumentException("sender must be CanvasBase type");
            if (e.ChangedButton == MouseButton.Left)
            {
                //计算起始坐标
                var pointInScreen = e.GetPosition(c);
                var pointInPhysical = c.Coordinate.GetPhysicalPointFromScreen(pointInScreen);
                // A press outside the physical area starts nothing, but base.MouseDown still runs.
                if (!c.Coordinate.PhysicalRect.Contains(pointInPhysical))
                {
                    return;
                }
                pointInPhysical = c.Coordinate.CoercePointInPhysicalRect(pointInPhysical);

                // Both corners start at the press point, so the new rectangle has zero size until
                // the first move. The capture taken below keeps moves and the release arriving
                // when the pointer leaves the canvas, and it also blocks wheel zoom in ToolROIBase
                // during the drag.
                _startPoint = pointInPhysical;
                _endPoint = pointInPhysical;

                //本地创建新图形
                RectangleViewModel = CreateNewRectangleViewModelBase(_startPoint, _endPoint);

                //报告给外界
                AddROIHandler?.Invoke(sender, new ROIEventArgs() { Graphic = RectangleViewModel });

                //获取鼠标所有权
                c.CaptureMouse();
            }
            base.MouseDown(sender, e);
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {

            CanvasBase c = sender as CanvasBase;
            if (c == null) throw new ArgumentException("sender must be CanvasBase type");
            // While no drag is in progress, a move only reaches the base handler.
            if (RectangleViewModel != null)
            {
                //计算终止坐标
                Point pointInScreen = e.GetPosition(c);
                //按住shift画正方形
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Shift squaring works in screen space: the longer of the two offsets is
                    // applied to both axes and each axis keeps its own sign. For example, a start
                    // of (100,100) and a pointer at (130,90) give diffX 30, diffY -10 and diff 30,
                    // so the corner becomes (130,70).
                    Point startPointInScreen = c.Coordinate.GetScreenPointFromPhysical(_startPoint);
                    double diffX = pointInScreen.X - startPointInScreen.X;
                    double diffY = pointInScreen.Y - startPointInScreen.Y;
                    double diff = Math.Abs(diffX) > Math.Abs(diffY) ? Math.Abs(diffX) : Math.Abs(diffY);
                    pointInScreen.X = startPointInScreen.X + (diffX > 0 ? diff : -diff);
                    pointInScreen.Y = startPointInScreen.Y + (diffY > 0 ? diff : -diff);
                }
                var pointInPhysical = c.Coordinate.GetPhysicalPointFromScreen(pointInScreen);
                var p2 = c.Coordinate.CoercePointInPhysicalRect(pointInPhysical);//【约束点坐标】
                // If coercion moved the point, the pointer is outside the physical area and the
                // update is skipped. The rectangle then keeps its last in-bounds size instead of
                // being clamped to the edge.
                if (p2.Equals(pointInPhysical))
                {
                    //更新界面显示【由外界修改】
                    RectangleViewModel.Rect = new Rect(_startPoint, p2);

                    _endPoint = p2;
                }
            }
            base.MouseMove(sender, e);
        }

        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasBase c = sender as CanvasBase;
            if (c == null) throw new ArgumentException("sender must be CanvasBase type");
            if (e.ChangedButton == MouseButton.Left)
            {
                if (RectangleViewModel != null)
                {
                    // Capture is released before the finish callbacks run.
                    c.ReleaseMouseCapture();
                    // AddROI already reported the shape at press time, so a rejected shape is
                    // first withdrawn with RemoveROI and then reported with the illegal action.
                    if (Islegal(RectangleViewModel, c))
                    {
                        OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs(RectangleViewModel, GraphicActions.add));
                    }
                    else
                    {
                        RemoveROIHandler?.Invoke(sender, new ROIEventArgs { Graphic = RectangleViewModel });
                        OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs(RectangleViewModel, GraphicActions.illegal));
                    }
                    // Clearing the field ends the drag, so later moves are ignored.
                    RectangleViewModel = null;
                }
            }

            base.MouseUp(sender, e);
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            CanvasBase c = sender as CanvasBase;
            if (c != null)
            {
                // Cancelling only has an effect during a drag: the shape is withdrawn, reported
                // with the remove action, and the capture is released. A key from a sender that is
                // not a CanvasBase goes straight to the base handler.
                if (e.Key == Key.Escape || e.Key == Key.Delete)
                {
                    if (RectangleViewModel != null)
                    {
                        RemoveROIHandler?.Invoke(sender,new ROIEventArgs() { Graphic=RectangleViewModel});
                        OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs (RectangleViewModel, GraphicActions.remove));
                        RectangleViewModel = null;
                        c.ReleaseMouseCapture();
                    }
                }
            }

            base.KeyDown(sender, e);
        }
    }
}
