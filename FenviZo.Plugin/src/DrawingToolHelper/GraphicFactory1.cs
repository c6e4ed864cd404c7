using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;

namespace FenviZo.Plugin.DrawingToolHelper
{
    public class GraphicFactory1 : GraphicFactory
    {
        public override GraphicBase GetGraphic(GraphicViewModelBase vm)
        {
            if (vm is ImageViewModel)
            {
                return new GraphicImage1 { DataContext = vm };
            }
            return base.GetGraphic(vm);
        }
    }
}
