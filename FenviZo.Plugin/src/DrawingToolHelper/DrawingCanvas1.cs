using DrawingTool;

namespace FenviZo.Plugin.DrawingToolHelper
{
    public class DrawingCanvas1 : DrawingCanvas
    {
    }
}
