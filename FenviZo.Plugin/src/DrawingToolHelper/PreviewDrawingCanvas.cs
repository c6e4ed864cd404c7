/*
 * Declares a canvas type that adds no members to DrawingCanvas.
 */
using DrawingTool;

namespace FenviZo.Plugin.DrawingToolHelper
{
    public class PreviewDrawingCanvas : DrawingCanvas
    {
    }
}
