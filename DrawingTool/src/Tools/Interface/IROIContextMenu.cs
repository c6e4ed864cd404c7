/*
 * Exposes a settable function that builds the context menu for a given graphic.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;
using System;
using System.Windows.Controls;

namespace DrawingTool.Tools.Interface
{
    public interface IROIContextMenu
    {

        Func<GraphicBase, ContextMenu> GetGraphicContextMenu { set; get; }
    }
}
