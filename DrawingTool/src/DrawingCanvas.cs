/*
 * Extends ROICanvas with a fixed set of drawing tools and lets callers add or remove WPF visuals
 * directly in its visual collection.
 */
using DrawingTool.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DrawingTool.Factory;
using DrawingTool.Factory.Material;

namespace DrawingTool
{
    public class DrawingCanvas : ROICanvas
    {
        public DrawingCanvas()
        {
            // The ??= keeps a list that already exists and creates one only when it is null. The
            // six tool types are then appended in this order.
            AvailableTools ??=  new();
            AvailableTools.Add(typeof(ToolRectangle));
            AvailableTools.Add(typeof(ToolPointer));
            AvailableTools.Add(typeof(ToolEllipse));
            AvailableTools.Add(typeof(ToolPolygon));
            AvailableTools.Add(typeof(ToolRuler));
            AvailableTools.Add(typeof(ToolPolygonArbitrary));

        }

        public void AddVisual(Visual visual)
        {
            VisualColletion.Add(visual);
        }

        public void RemoveVisual(Visual visual)
        {
            VisualColletion.Remove(visual);
        }
    }
}
