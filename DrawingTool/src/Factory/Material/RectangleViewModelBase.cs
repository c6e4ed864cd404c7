/*
 * A rectangle ROI whose Rect also becomes ROIRect, notifying the view and GraphicsChanged
 * subscribers on each set.
 */
using System.Windows;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// VM for RectangleViewModel
    /// </summary>
    public class RectangleViewModelBase: ROIViewModelBase
    {
        
        private Rect _rect;

        /// <summary>
        /// In the unit of pixel.
        /// </summary>
        public Rect Rect { get => _rect; set {
                // The result of SetProperty is not checked, so ROIRect and GraphicsChanged are
                // raised even when the value is unchanged.
                SetProperty(ref _rect, value);
                this._roiRect = value;
                OnPropertyChanged(nameof(ROIRect));
                GraphicsChangedHandler?.Invoke(this);
            } }

        public override Point[] GetActualPoints()
        {
            return new Point[] { Rect.TopLeft, Rect.TopRight, Rect.BottomRight, Rect.BottomLeft };
        }
    }
}
