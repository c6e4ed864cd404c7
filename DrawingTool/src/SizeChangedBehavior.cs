using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using DrawingTool.Factory.Products;
using DrawingTool.Factory.Material;
using DrawingTool.Tools;
using DrawingTool.Tools.Interface;
using DrawingTool.Factory;

namespace DrawingTool
{
    public enum SizeChangedBehavior
    {
        NoChange,
        /// <summary>
        /// Calculate the required zoomscale and translate so that ROIRect is displayed to its full extent in the viewport.
        /// </summary>
        FitToCanvas,
        /// <summary>
        /// To keep the screen render unchanged when sizeing happens.
        /// </summary>
        KeepTheView
    }
}
