/*
 * A relative graphic whose only state is a stroke brush; both constructors freeze that brush, and
 * the parameterless one uses light blue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrawingTool.Factory.Material
{
    public class CrosshairViewModel: GraphicRelativeViewModelBase
    {
        public Brush Stroke { get; set; }
        public CrosshairViewModel()
        {
            this.Stroke = Brushes.LightBlue;
            this.Stroke.Freeze();
        }
        public CrosshairViewModel(Brush brush)
        {
            this.Stroke = brush;
            Stroke.Freeze();
        }
    }
}
