/*
 * Clamps a point into a rectangle, treating each axis separately. Point is a struct, so the
 * caller's value stays unchanged and the clamped copy is returned; for example, (120,-5) in
 * (0,0,100,100) becomes (100,0).
 */
using System.Windows;

namespace DrawingTool.Share
{
    public static class PointExtentMethod
    {
        public static Point CoercePointInRect(this Point p, Rect rect)
        {
            if (p.X > rect.Right)
                p.X = rect.Right;
            else if (p.X < rect.Left)
            {
                p.X = rect.Left;
            }
            if (p.Y > rect.Bottom)
                p.Y = rect.Bottom;
            else if (p.Y < rect.Top)
            {
                p.Y = rect.Top;
            }
            return p;
        }
    }
}
