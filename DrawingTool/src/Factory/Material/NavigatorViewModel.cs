/*
 * A relative graphic whose only state is its RelativePlacement, which notifies the view on change.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrawingTool.Factory.Material
{
    public class NavigatorViewModel: GraphicRelativeViewModelBase
    {
        private RelativePlacement _placement;


        public RelativePlacement Placement { get => _placement; set => SetProperty(ref _placement, value); }
    }
}
