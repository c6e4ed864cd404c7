/*
 * Shared base for the region-drawing tools. It keeps the add, remove and finished delegates behind
 * events so subclasses can raise them directly, zooms the canvas on the mouse wheel, and offers an
 * Islegal hook that accepts every shape unless a subclass overrides it.
 */
using DrawingTool.Factory.Material;
using System.Windows.Input;

namespace DrawingTool.Tools
{
    public abstract class ToolROIBase : ToolBase
    {
        /// <summary>
        /// These protected delegate fields back the events below. Subclasses invoke them with ?.
        /// because each stays null until something subscribes.
        /// </summary>
        protected AddROIEventHandler AddROIHandler;
        protected RemoveROIEventHandler RemoveROIHandler;
        protected FinishROIEventHandler OperationFinishedCallbackHandler;

        public event AddROIEventHandler AddROI
        {
            add => AddROIHandler += value;
            remove => AddROIHandler -= value;
        }
        public event RemoveROIEventHandler RemoveROI
        {
            add => RemoveROIHandler += value;
            remove => RemoveROIHandler -= value;
        }
        public event FinishROIEventHandler OperatinFinishedCallback
        {
            add => OperationFinishedCallbackHandler += value;
            remove => OperationFinishedCallbackHandler -= value;
        }

        public override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            CanvasBase container = sender as CanvasBase;
            if (container == null) throw new ArgumentException("sender must be CanvasBase type");
            // Wheel zoom is skipped while the canvas holds mouse capture, which the drawing tools
            // take for the length of a drag.
            if (!container.IsMouseCaptured)
            {
                // A positive delta zooms in; a zero or negative delta zooms out. Both zoom around
                // the pointer position.
                if (e.Delta > 0)
                {
                    container.Coordinate.ZoomIn(e.GetPosition(container));
                }
                else
                {
                    container.Coordinate.ZoomOut(e.GetPosition(container));
                }
            }

            base.MouseWheel(sender, e);
        }

        protected virtual bool Islegal(GraphicViewModelBase viewModelBase, CanvasBase container)
        {
            return true;
        }
    }
}
