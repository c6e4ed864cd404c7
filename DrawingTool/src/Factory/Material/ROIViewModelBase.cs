using System;
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// This ROI is used to describe the area proportion corresponded to the BitmapSource.
    /// Because it's a relative proportion to the whole image.
    /// So, the area is based on normalization of size. ([0,1], [0, 1]) = Whole Image
    /// So, whatever the zoomScale is, this VM does not relevant to the ZoomScale in the BitmapViewerContol.
    /// </summary>
    public class ROIViewModelBase : GraphicViewModelBase
    {

        /// <summary>
        /// is ROI Selected.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Add this new event because the ROIViewModel need to tell its parent BitmapViewer to AddROI
        /// because graphics are also raised with graphics changes.
        /// </summary>
        protected Action<ROIViewModelBase> GraphicsChangedHandler;

        private Brush _stroke;
        /// <summary>
        /// In the unit of relative ratio [0,1]
        /// </summary>
        protected Rect _roiRect;
        private string _toolTipString;
        private int _id;
        private string _description;
        private Brush _fill;

        private bool _isSelectable = true;
        public bool IsSelected {
            get => _isSelected;
            set
            {
                if(IsSelectable)
                {
                    SetProperty(ref _isSelected, value);
                }
                else
                {
                    SetProperty(ref _isSelected, false);
                }
            }
        }

        public bool IsSelectable { get => _isSelectable;
            set
            {
                SetProperty(ref _isSelectable, value);
                if (!_isSelectable)
                {
                    IsSelected = false;
                }
            } }

        private bool _isRenderShow = true;

        public bool IsRenderShow { get => _isRenderShow; set => SetProperty(ref _isRenderShow, value); }

        public virtual Point[] GetActualPoints()
        {
            return null;
        }

        //When vmGraphicsChangedHandler is raised, call GraphicsChangedHandler
        //So that we need to add a new function inside BitmapViewer to handle the graphics changed event.
        //So we can refresh our graphics on render.
        public event Action<ROIViewModelBase> GraphicsChanged
        {
            add
            {
                GraphicsChangedHandler += value;
            }

            remove
            {
                GraphicsChangedHandler -= value;
            }
        }
        public Brush Stroke { get => _stroke; set => SetProperty(ref _stroke, value); }
        public Rect ROIRect => _roiRect;
        public string ToolTipString { get => _toolTipString; set => SetProperty(ref _toolTipString, value); }
        public int Id { get => _id; set => SetProperty(ref _id, value); }
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public Brush Fill { get => _fill; set => SetProperty(ref _fill, value); }
    }
}
