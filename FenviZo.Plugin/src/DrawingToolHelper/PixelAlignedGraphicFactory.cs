/*
 * Image view models get a PixelAlignedGraphicImage. Every other view model gets whatever graphic
 * the base factory makes for it.
 */
using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;

namespace FenviZo.Plugin.DrawingToolHelper
{
    public class PixelAlignedGraphicFactory : GraphicFactory
    {
        public override GraphicBase GetGraphic(GraphicViewModelBase vm)
        {
            if (vm is ImageViewModel)
            {
                return new PixelAlignedGraphicImage { DataContext = vm };
            }
            return base.GetGraphic(vm);
        }
    }
}
