/*
 * Selection tool for a DrawingCanvas. A left press on a selectable ROI selects the topmost one hit
 * and clears the others; dragging then moves its body or resizes it by the handle pressed. A press
 * on empty space drags a dashed rubber band that selects every ROI it touches. Hovering shows the
 * cursor of the handle under the pointer. Delete removes the selected ROIs through RemoveROI.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingTool.Tools
{
    public class ToolPointer : ToolROIBase
    {
        /// <summary>
        /// The ROI being moved or resized and the handle pressed (-1 for its body).
        /// </summary>
        private GraphicROIBase _target;
        private int _handle;

        /// <summary>
        /// The rubber band while one is dragged.
        /// </summary>
        private GraphicSelection _selection;

        /// <summary>
        /// Physical position of the press or of the last move.
        /// </summary>
        private Point _lastPoint;

        public ToolPointer()
        {
            _descriptionToolTip = new ToolTip { Content = "Pointer" };
        }

        public override Cursor GetCursor()
        {
            return Cursors.Arrow;
        }

        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            DrawingCanvas canvas = sender as DrawingCanvas ?? throw new ArgumentException("sender must be DrawingCanvas type");
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastPoint = canvas.Coordinate.GetPhysicalPointFromScreen(e.GetPosition(canvas));
                (_target, _handle) = HitTest(canvas, _lastPoint);
                foreach (var roi in canvas.GetAllROIs())
                {
                    roi.IsSelected = roi == _target;
                }
                if (_target != null)
                {
                    _target.StartResize();
                }
                else
                {
                    _selection = new GraphicSelection(new Rect(_lastPoint, _lastPoint), Brushes.Gray) { Coordinate = canvas.Coordinate };
                    canvas.AddVisual(_selection);
                }
                canvas.CaptureMouse();
            }
            base.MouseDown(sender, e);
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            DrawingCanvas canvas = sender as DrawingCanvas ?? throw new ArgumentException("sender must be DrawingCanvas type");
            var point = canvas.Coordinate.GetPhysicalPointFromScreen(e.GetPosition(canvas));
            if (_target != null)
            {
                // MoveHandler adds each delta to the last point it accepted.
                _target.MoveHandler(_handle, point - _lastPoint);
                _lastPoint = point;
            }
            else if (_selection != null)
            {
                _selection.Rect = new Rect(_lastPoint, point);
            }
            else
            {
                var (roi, handle) = HitTest(canvas, point);
                canvas.Cursor = roi?.GetHandlerCursor(handle) ?? GetCursor();
            }
            base.MouseMove(sender, e);
        }

        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            DrawingCanvas canvas = sender as DrawingCanvas ?? throw new ArgumentException("sender must be DrawingCanvas type");
            if (e.ChangedButton == MouseButton.Left)
            {
                canvas.ReleaseMouseCapture();
                _target?.EndResize();
                _target = null;
                if (_selection != null)
                {
                    canvas.RemoveVisual(_selection);
                    foreach (var roi in canvas.GetAllSelectableROI())
                    {
                        roi.IsSelected = roi.IntersectsWith(_selection.Rect);
                    }
                    _selection = null;
                }
            }
            base.MouseUp(sender, e);
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            DrawingCanvas canvas = sender as DrawingCanvas ?? throw new ArgumentException("sender must be DrawingCanvas type");
            if (e.Key == Key.Delete)
            {
                foreach (var roi in canvas.GetAllSelectableROI().Where(r => r.IsSelected).ToList())
                {
                    RemoveROIHandler?.Invoke(sender, new ROIEventArgs { Graphic = roi.DataContext as GraphicViewModelBase });
                }
            }
            base.KeyDown(sender, e);
        }

        /// <summary>
        /// The topmost selectable ROI under the physical point and the hit code it returns.
        /// </summary>
        private static (GraphicROIBase, int) HitTest(DrawingCanvas canvas, Point pointInPhysical)
        {
            foreach (var roi in canvas.GetAllSelectableROI())
            {
                int hit = roi.GetHitTestResult(pointInPhysical);
                if (hit != -2)
                {
                    return (roi, hit);
                }
            }
            return (null, -2);
        }
    }
}
