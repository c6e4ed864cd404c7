/*
 * A plain rectangle ROI that adds nothing to its base.
 */
using System.Windows;

namespace DrawingTool.Factory.Material
{
    public class RectangleViewModel: RectangleViewModelBase
    {

    }
}
