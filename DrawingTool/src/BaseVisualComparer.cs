using DrawingTool.Factory.Products;
using System.Windows.Media;

namespace DrawingTool
{
    public class BaseVisualComparer
    {
        public int Compare(Visual x, Visual y)
        {
            int compareRes = OnCompare(x, y);

            if(x.GetType() == typeof(GraphicCrosshair))
            {
                return 1;   // It is impossible that crosshair's value is less than GeometryDrawing
            }

            else if(y.GetType() == typeof(GraphicCrosshair))
            {
                return -1;
            }

            return compareRes;
        }

        protected virtual int OnCompare(Visual x, Visual y)
        {
            // We will make that default compare result will be one of these values:
            // { 1, -1 }
            // Now this method returns 1.

            return 1;
        }
    }
}
