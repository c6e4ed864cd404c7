namespace FenviZo.Plugin.Model
{
    public enum Flip
    {
        None,
        Horizon,
        Vertical,
        Both
    }

    /// <summary>
    /// Clockwise rotation in quarter turns; ImageService casts it to and from int.
    /// </summary>
    public enum ImageRotation
    {
        deg0,
        deg90,
        deg180,
        deg270
    }

    /// <summary>
    /// Where the image's original top-left corner lies after rotations and flips; "Ant" marks a mirrored image.
    /// </summary>
    public enum GestureType
    {
        LT,
        AntLT,
        RT,
        AntRT,
        LB,
        AntLB,
        RB,
        AntRB
    }

    public enum OperationType
    {
        Clk90,
        AntClk90,
        FlipHorizontal,
        FlipVertical
    }

    /// <summary>
    /// LK220 control sensor; the value is the device's mode number.
    /// </summary>
    public enum SensorMode
    {
        Internal = 0,
        External = 1
    }

    /// <summary>
    /// The content view's image sources, in the order of its tabs.
    /// </summary>
    public enum DisplayMode
    {
        Frame,
        File,
        CGH,
        Pattern
    }

    public enum PatternType
    {
        FresnelLens,
        Diffraction,
        Vortex,
        CubicPhase
    }

    /// <summary>
    /// How a loaded file is fitted to the screen, in the order of the resize list.
    /// </summary>
    public enum ResizeType
    {
        Center,
        Fit,
        Fill,
        Stretch
    }

    /// <summary>
    /// The mode numbers cgh_image_resize takes.
    /// </summary>
    public enum CGHResizeModeEnum
    {
        CenterNoScale = 0,
        Fit = 1,
        Fill = 2,
        Stretch = 3
    }
}
