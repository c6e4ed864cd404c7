/*
 * Geometry helpers for rectangles: two overlap tests that require a minimum overlap size, and a
 * clamp that fits a rectangle inside an area by shrinking it first and then shifting it.
 */
using System.Windows;
using System.Windows.Media;

namespace DrawingTool.Share
{
    public static class RectExtendMethod
    {
        public static bool Isintersect(this Rect r1, Rect r2, double minsize=8)
        {
            // The overlap on each axis is measured from the later-starting edge to the nearer far
            // edge. For example, r1 (0,0,10,10) and r2 (5,5,10,10) give w = 10 - 5 = 5, which is
            // below the default of 8, so the result is false.
            double w = Math.Min(r1.Right, r2.Right) - Math.Max(r1.Left, r2.Left);
            double h = Math.Min(r1.Bottom, r2.Bottom) - Math.Max(r1.Top, r2.Top);
            if (w < minsize)
                return false;
            if (h < minsize)
                return false;
            return true;
        }
        public static bool Isintersect(this Geometry g1,Geometry g2,double minsize=20)
        {
            // The result is true only if the intersection's bounding box is at least minsize wide
            // and tall.
            var g=Geometry.Combine(g1, g2, GeometryCombineMode.Intersect, null);
            if(g!=null)
            {
                if (g.Bounds.Width < minsize)
                    return false;
                if (g.Bounds.Height < minsize)
                    return false;
                return true;
            }
            return false;

        }
        public static Rect CoerceRectInArea(this Rect rect, Rect area)
        {
            // The size is capped first so that the shifts below can always fit the rectangle. For
            // example, area (0,0,100,100) and rect (90,10,20,20) end with X = 80.
            if (rect.Width > area.Width)
                rect.Width = area.Width;
            if (rect.Height > area.Height)
                rect.Height = area.Height;

            if (rect.Right > area.Right)
                rect.X = area.Right - rect.Width;
            if (rect.X < area.Left)
                rect.X = area.Left;

            if (rect.Bottom > area.Bottom)
                rect.Y = area.Bottom - rect.Height;
            if (rect.Y < area.Top)
                rect.Y = area.Top;
            return rect;
        }
    }
}
