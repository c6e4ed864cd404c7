/*
 * Event data for the tools: ROIEventArgs carries the shape being added or removed, and
 * ROIActionFinishEventArgs also carries the action (add, remove or illegal) that ended the
 * gesture.
 */
using DrawingTool.Factory.Material;

namespace DrawingTool.Tools
{
    public class ROIEventArgs : EventArgs
    {
        public GraphicViewModelBase Graphic { get; set; }
    }
    public class ROIActionFinishEventArgs : EventArgs
    {
        public GraphicViewModelBase Graphic { get; set; }
        public GraphicActions Action { get; set; }
        public ROIActionFinishEventArgs() { }
        public ROIActionFinishEventArgs(GraphicViewModelBase g, GraphicActions a) { Graphic = g; Action = a; }
    }
}
