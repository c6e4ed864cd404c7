/*
 * Rectangle drawing tool: it supplies the cursor, the tooltip and the rectangle view model that
 * the shared drag logic in ToolRectangleROIBase stretches, and it rejects any rectangle that ends
 * with zero width or height.
 */
using DrawingTool.Factory.Material;
using DrawingTool.Properties;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrawingTool.Tools
{
    public class ToolRectangle : ToolRectangleROIBase
    {
        private static Cursor cursor;

        static ToolRectangle()
        {
            // The cursor bytes are read once for the type, so every instance shares one Cursor
            // object.
            cursor = new Cursor(new MemoryStream(Resources.CurRectangle));
        }
        public override Cursor GetCursor()
        {
            return cursor;
        }

        protected override RectangleViewModelBase CreateNewRectangleViewModelBase(Point startPoint, Point endPoint)
        {
            return new RectangleViewModel()
            {
                Rect = new Rect(startPoint,endPoint),
            };
        }

        protected override bool Islegal(GraphicViewModelBase viewModelBase, CanvasBase c)
        {
            RectangleViewModel r = viewModelBase as RectangleViewModel;
            // A click without a drag leaves the start and end points equal, which gives a
            // zero-size Rect that MouseUp then withdraws as illegal.
            if (r.Rect.Width == 0 || r.Rect.Height == 0)
                return false;
            return true;
        }

        public ToolRectangle() 
        {
            _descriptionToolTip = new ToolTip { Content = "Rectangle" };
        }
    }
}
