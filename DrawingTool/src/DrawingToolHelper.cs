/*
 * Draws view-model shapes at the image's original pixel size and writes the result to a TIFF file.
 * SaveImage first builds an off-screen canvas through GetOriginalScalCanvas. It then passes that
 * canvas to SaveImageWithVisual, which renders it to a bitmap, crops it to the requested size and
 * encodes it as one TIFF frame. The canvas is measured and arranged before it is rendered, because
 * it has no parent window to lay it out.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawingTool.Factory;
using DrawingTool.Factory.Material;

namespace DrawingTool
{
    public static class DrawingToolHelper
    {
        public static void SaveImageWithVisual(string fileNameWithoutExtension,  Visual visual, int width, int height, double dpiX = 96.0, double dpiY = 96.0)
        {
            // The bitmap is width by height pixels at the given DPI. At the default of 96, one
            // device-independent unit maps to one pixel, so a 640 by 480 canvas fills the bitmap
            // exactly.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(width, height, dpiX,
                dpiY, System.Windows.Media.PixelFormats.Default);
            renderTarget.Render(visual);
            CroppedBitmap croppedBitmap =
                new CroppedBitmap(renderTarget, new System.Windows.Int32Rect(0, 0, width, height));

            BitmapEncoder encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
            // The .tiff extension is appended to the name. File.Create overwrites an existing
            // file, and the using block closes the stream even if encoding throws.
            using (FileStream fileStream = File.Create(fileNameWithoutExtension + ".tiff"))

            {
                encoder.Save(fileStream);
            }
        }

        public static CanvasBase GetOriginalScalCanvas(Coordinate coord, IEnumerable<GraphicViewModelBase> graphicViewModels, IGraphicFactory factory = default)
        {
            // The canvas gets a clone rather than the caller's coord instance.
            Coordinate copiedCoord = (Coordinate)coord.Clone();
            CanvasBase canvas = new CanvasBase
            {
                Width = copiedCoord.PixelSize.Width,
                Height = copiedCoord.PixelSize.Height,
                RenderSize = copiedCoord.PixelSize,
                Coordinate = copiedCoord,
                Items = graphicViewModels,
            };
            // When no factory is passed, a new GraphicFactory is used.
            canvas.GraphicFactory = factory ?? new GraphicFactory(); 
            canvas.UpdateVisuals();
            // Measuring with unbounded space and then arranging at the desired size gives the
            // canvas a layout without a window.
            canvas.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            canvas.Arrange(new Rect(canvas.DesiredSize));
            return canvas;
        }

        public static void SaveImage(string fileNameWithoutExtension,
            IEnumerable<GraphicViewModelBase> graphicViewModels, Coordinate coord, IGraphicFactory factory = default)
        {
            var can = GetOriginalScalCanvas(coord, graphicViewModels, factory);
            // The render size is truncated to whole pixels, so a width of 640.7 becomes 640.
            SaveImageWithVisual(fileNameWithoutExtension, can, (int)can.RenderSize.Width, (int)(can.RenderSize.Height));
        }
    }
}
