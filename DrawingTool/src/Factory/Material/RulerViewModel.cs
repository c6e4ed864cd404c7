/*
 * A measuring line between two points. Each end-point setter rebuilds OccupationRect from both
 * points, and StringFormat starts with a default format for the displayed length.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// Ruler VM
    /// </summary>
    public class RulerViewModel: GraphicRelativeLineViewModelBase
    {
        /// <summary>
        /// The StartPoint and EndPoint are the absolute positions on BitmapSource
        /// </summary>
        private Point _startPoint;
        private Point _endPoint;
        private string stringFormat;
        public Point StartPoint { get => _startPoint; set {
                SetProperty(ref _startPoint, value);
                // new Rect(Point, Point) orders the corners itself, so start (10,40) and end
                // (30,5) give X 10, Y 5, width 20 and height 35.
                this.OccupationRect = new Rect(_startPoint, _endPoint);
            } }
        public Point EndPoint { get => _endPoint; set {
                SetProperty(ref _endPoint, value);
                this.OccupationRect = new Rect(_startPoint, _endPoint);
            } }

        public string StringFormat { get => stringFormat; set => SetProperty(ref stringFormat, value); }

        public RulerViewModel()
        {
            stringFormat = "{0:0} um";
        }
    }
}
