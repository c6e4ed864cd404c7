namespace DrawingTool.Factory
{

    /// <summary>
    /// Sometims we need to tell the graphics where to place 
    /// </summary>
    public enum RelativePlacement
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        BottomOutside
    }

}
