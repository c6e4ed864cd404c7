namespace DrawingTool.Factory.Products
{
    /// <summary>
    /// Marks graphics placed by the view rather than by image data: crosshair, navigator, ruler and scaler.
    /// </summary>
    public interface IRelativeGraphic
    {
    }
}
