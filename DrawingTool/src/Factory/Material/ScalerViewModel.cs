using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// This is the ViewModel used to describe the scale bar on screen.
    /// It's depend on BitmapViewMode to get the ZoomScale.
    /// It will update onto the DrawingGroup.
    /// </summary>
    public class ScalerViewModel : GraphicRelativeViewModelBase
    {
        private RelativePlacement _scalerPlacement;
        public RelativePlacement ScalarPlacement { get => _scalerPlacement; set => SetProperty(ref _scalerPlacement, value); }

        public ScalerViewModel()
        {
            _scalerPlacement = RelativePlacement.BottomLeft;
        }
    }
}
