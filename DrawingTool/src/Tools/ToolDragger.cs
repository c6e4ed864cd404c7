/*
 * Pans the view: a left drag moves the canvas's coordinate by the pointer's screen movement, with
 * the mouse captured for the length of the drag. The wheel zooms, as in every ToolROIBase.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrawingTool.Tools
{
    public class ToolDragger : ToolROIBase
    {
        /// <summary>
        /// Screen position of the press or of the last move.
        /// </summary>
        private Point _lastPoint;

        public ToolDragger()
        {
            _descriptionToolTip = new ToolTip { Content = "Dragger" };
        }

        public override Cursor GetCursor()
        {
            return Cursors.Hand;
        }

        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            CanvasBase canvas = sender as CanvasBase ?? throw new ArgumentException("sender must be CanvasBase type");
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastPoint = e.GetPosition(canvas);
                canvas.CaptureMouse();
            }
            base.MouseDown(sender, e);
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            CanvasBase canvas = sender as CanvasBase ?? throw new ArgumentException("sender must be CanvasBase type");
            if (canvas.IsMouseCaptured)
            {
                var point = e.GetPosition(canvas);
                canvas.Coordinate.Move(point - _lastPoint);
                _lastPoint = point;
            }
            base.MouseMove(sender, e);
        }

        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasBase canvas = sender as CanvasBase ?? throw new ArgumentException("sender must be CanvasBase type");
            if (e.ChangedButton == MouseButton.Left)
            {
                canvas.ReleaseMouseCapture();
            }
            base.MouseUp(sender, e);
        }
    }
}
