namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// The base graphics that are rendered onto the BitmapSource.
    /// </summary>
    public abstract class GraphicRelativeViewModelBase: GraphicViewModelBase
    {

    }
}
