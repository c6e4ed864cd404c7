/*
 * Measuring-line tool. A left press inside the physical area starts a RulerViewModel with both
 * ends at the press point, moves drag its end point, and the release either confirms the line or
 * withdraws it when both ends coincide. _graphic is non-null only during a drag and serves as the
 * state flag, and the mouse stays captured in between. Escape or Delete cancels the line. Unlike
 * the rectangle tool, a move outside the area clamps the end point to the edge instead of being
 * ignored.
 */
using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using DrawingTool.Properties;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrawingTool.Tools
{
    public class ToolRuler : ToolROIBase
    {
        private static Cursor cursor;
        
        /// <summary>
        /// The line being drawn; it is null outside a drag.
        /// </summary>
        private RulerViewModel _graphic;

        static ToolRuler()
        {
            // The cursor is loaded once for the type and shared by every instance.
            cursor = new Cursor(new MemoryStream(Resources.curruler));
        }
        public override Cursor GetCursor()
        {
            return cursor;
        }
        public override void KeyDown(object sender, KeyEventArgs e)
        {
            CanvasBase container = sender as CanvasBase;
            // Unlike the rectangle tool, this handler throws on a sender that is not a CanvasBase
            // instead of passing the key through.
            if (container == null) throw new ArgumentException("Sender must be typeof CanvasBase");
            // Cancelling a line being drawn reports the removal and a remove finish for it,
            // releases the capture and resets the state.
            if ((e.Key == Key.Escape || e.Key == Key.Delete) && _graphic != null)
            {
                RemoveROIHandler?.Invoke(sender, new ROIEventArgs() { Graphic = _graphic });
                OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs { Graphic = _graphic, Action = GraphicActions.remove });
                container.ReleaseMouseCapture();
                _graphic = null;
            }

            base.KeyDown(sender, e);
        }
        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            CanvasBase container = sender as CanvasBase;
            if (container == null) throw new ArgumentException("Sender must be typeof CanvasBase");
            //测量只关联左键
            if (e.ChangedButton == MouseButton.Left)
            {
                //本地创建新图形
                var pointInScreen = e.GetPosition(container);
                // The press point is not coerced, because the Contains check below already
                // requires it to lie inside the physical area.
                var pointInPhysical = container.Coordinate.GetPhysicalPointFromScreen(pointInScreen);
                //当鼠标按下点在框内时响应
                if (container.Coordinate.PhysicalRect.Contains(pointInPhysical))
                {
                    _graphic = new RulerViewModel()
                    {
                        StartPoint = pointInPhysical,
                        EndPoint = pointInPhysical,
                    };

                    AddROIHandler?.Invoke(sender, new ROIEventArgs() { Graphic = _graphic });

                    // The capture keeps moves and the release arriving if the pointer leaves the
                    // canvas, and it suspends wheel zoom in ToolROIBase.
                    container.CaptureMouse();
                }
            }

            base.MouseDown(sender, e);
        }
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            CanvasBase container = sender as CanvasBase;
            if (container == null) throw new ArgumentException("Sender must be typeof CanvasBase");
            // This returns before base.MouseMove, so the base handler is not called while no ruler
            // is being drawn.
            if (_graphic == null) return;
            var pointInScreen = e.GetPosition(container);
            var pointInPhysical = container.Coordinate.GetPhysicalPointFromScreen(pointInScreen);
            // The end point is clamped to the physical area, so a drag past the edge pins it
            // there. For example, with an area spanning 0 to 100, a pointer at physical (130,50)
            // puts the end at (100,50).
            _graphic.EndPoint = container.Coordinate.CoercePointInPhysicalRect(pointInPhysical);
           
            base.MouseMove(sender, e);
        }
        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasBase container = sender as CanvasBase;
            if (container == null) throw new ArgumentException("Sender must be typeof CanvasBase");
            if (e.ChangedButton == MouseButton.Left)
            {
                if (_graphic != null)
                {
                    container.ReleaseMouseCapture();
                    // A line whose ends coincide, such as one made by a click without movement, is
                    // withdrawn with RemoveROI (AddROI already showed it) and then reported with
                    // the illegal action.
                    if (Islegal(_graphic, container))
                    {
                        OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs() { Graphic = _graphic, Action = GraphicActions.add });
                    }
                    else
                    {
                        RemoveROIHandler?.Invoke(sender, new ROIEventArgs { Graphic = _graphic });
                        OperationFinishedCallbackHandler?.Invoke(sender, new ROIActionFinishEventArgs { Graphic = _graphic, Action = GraphicActions.illegal });
                    }
                    // Clearing the field ends the drag, so later moves are ignored.
                    _graphic = null;
                }
            }
            base.MouseUp(sender, e);
        }
        protected override bool Islegal(GraphicViewModelBase viewModelBase, CanvasBase container)
        {
            RulerViewModel rvm = viewModelBase as RulerViewModel;
            // Point equality is exact, so any nonzero movement, however small, counts as a valid
            // line.
            return rvm.StartPoint != rvm.EndPoint;
        }

        public ToolRuler() 
        {
            _descriptionToolTip = new ToolTip { Content = "Ruler" };
        }

    }
}
