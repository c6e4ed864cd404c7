/*
 * Maps a graphic view model to the graphic object that renders it.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;

namespace DrawingTool.Factory
{
    public interface IGraphicFactory
    {
        GraphicBase GetGraphic(GraphicViewModelBase vm);
    }
}
