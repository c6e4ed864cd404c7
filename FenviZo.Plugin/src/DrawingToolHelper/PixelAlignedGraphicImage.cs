/*
 * Draws the whole image into its screen rectangle and clips it to the coordinate system's physical
 * area. Both rectangles are first widened outward to whole pixels.
 */
using DrawingTool.Factory.Products;
using System;
using System.Windows;
using System.Windows.Media;

namespace FenviZo.Plugin.DrawingToolHelper
{
    //The Default GraphicImage will cause edge phenomenon, so we draw full image directlly
    public class PixelAlignedGraphicImage : GraphicImage
    {
        protected override void OnDraw(DrawingContext drawingContext)
        {
            Rect rect = Coordinate.GetScreenRectFromPhysical(Rect);
            Rect clipRect = Coordinate.GetScreenRectFromPhysical(Coordinate.PhysicalRect);

            // Flooring left and top and ceiling right and bottom only grows the rectangle. For
            // example, x from 10.3 to 20.6 becomes 10 to 21, so every edge lands on a pixel
            // boundary.
            rect = new Rect(
            new Point(Math.Floor(rect.Left), Math.Floor(rect.Top)),
            new Point(Math.Ceiling(rect.Right), Math.Ceiling(rect.Bottom)));

            clipRect = new Rect(
                new Point(Math.Floor(clipRect.Left), Math.Floor(clipRect.Top)),
                new Point(Math.Ceiling(clipRect.Right), Math.Ceiling(clipRect.Bottom)));

            // The clip is pushed before the draw and popped right after it, so it bounds only this
            // image.
            drawingContext.PushClip(new RectangleGeometry(clipRect));
            drawingContext.DrawImage(Image, rect);
            drawingContext.Pop();
        }
    }
}
