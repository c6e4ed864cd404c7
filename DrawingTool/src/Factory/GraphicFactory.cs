/*
 * Chooses the visual that renders a shape by testing the view model's runtime type. It then sets
 * the view model as that visual's DataContext so the visual's bindings read its data.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Factory.Products;

namespace DrawingTool.Factory
{
    public class GraphicFactory : IGraphicFactory
    {
        public virtual GraphicBase GetGraphic(GraphicViewModelBase vm)
        {
            GraphicBase graphic = null;
            // The tests run from top to bottom and the first match wins, so a view model that
            // derives from a listed type must appear above that type.
            if (vm is ImageViewModel)
                graphic = new GraphicImage();
            else if (vm is EllipseViewModel)
                graphic = new GraphicEllipse();
            else if (vm is RectangleViewModel)
                graphic = new GraphicRectangle();
            else if (vm is PolygonViewModel)
                graphic = new GraphicPolygon();
            else if (vm is RulerViewModel)
                graphic = new GraphicRuler();
            else if (vm is ScalerViewModel)
                graphic = new GraphicScaler { IsHitTestVisible = false };
            else if (vm is CrosshairViewModel)
                graphic = new GraphicCrosshair();
            else if (vm is NavigatorViewModel)
                graphic = new GraphicNavigator();
            graphic.DataContext = vm;
            return graphic;
        }
    }
}
