/*
 * Base for line-based relative graphics that holds a stroke, a selection state and an occupied
 * rectangle, each raising PropertyChanged through SetProperty only when its value changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// The graphics that based on a line
    /// </summary>
    public abstract class GraphicRelativeLineViewModelBase: GraphicRelativeViewModelBase
    {
        private Brush _stroke;
        private bool _isSelected;

        /// <summary>
        /// Area covered by the line; RulerViewModel rebuilds it from its two end points.
        /// </summary>
        private Rect _occupationRect;


        public Brush Stroke { get => _stroke; set => SetProperty(ref _stroke, value); }
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public Rect OccupationRect { get => _occupationRect; set => SetProperty(ref _occupationRect, value); }
    }
}
