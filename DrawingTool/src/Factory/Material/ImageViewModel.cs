/*
 * Holds an image and the rectangle it occupies, for binding to the view.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// Image VM
    /// </summary>
    public class ImageViewModel: GraphicViewModelBase
    {
        private ImageSource _image;

        private Rect _rect;

        public ImageSource Image
        {
            get => _image;
            set
            {
                // A WriteableBitmap is left unfrozen so its pixels can still be written after
                // assignment; null and already-frozen images are stored as they are.
                if (value != null && !value.IsFrozen && value is not WriteableBitmap)
                {
                    value.Freeze();
                }
                SetProperty(ref _image, value);
            }
        }

        public Rect Rect { get => _rect; set => SetProperty(ref _rect, value); }
    }
}
