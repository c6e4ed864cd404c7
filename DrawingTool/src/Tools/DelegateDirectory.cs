/*
 * Action kinds for graphic edits, plus the handler signatures for finishing, adding and removing
 * ROIs with their event-argument types.
 */
using DrawingTool.Factory.Material;

namespace DrawingTool.Tools
{
    public enum GraphicActions
    {
        add,
        illegal,
        remove,
        ZoomIn,
        ZoomOut
    }

    public delegate void FinishROIEventHandler(object sender, ROIActionFinishEventArgs e);
    public delegate void AddROIEventHandler(object sender, ROIEventArgs e);
    public delegate void RemoveROIEventHandler(object sender, ROIEventArgs e);
}
