/*
 * Converts a WPF bitmap into the model's ImageData as tightly packed Bgra32 bytes, Gray8 bytes, or
 * both. ConvertToBgra32 fills both buffers by also running ConvertToGray8 on the original bitmap,
 * so each call converts and copies the source twice.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenviZo.Plugin.Model;

namespace FenviZo.Plugin.Helper;
public static class ImageHelper
{
    public static ImageData ConvertToBgra32(BitmapSource bitmapSource)
    {
        var source = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 0);
        // Four bytes per pixel with no row padding; for example, a 100-pixel-wide image gives
        // 400-byte rows, and 100 rows need 40,000 bytes.
        int stride = source.PixelWidth * 4;
        byte[] pixelData = new byte[source.PixelHeight * (stride)];
        source.CopyPixels(pixelData, stride, 0);

        var data = new ImageData()
        {
            XSize = source.PixelWidth,
            YSize = source.PixelHeight,
            MultiChannelsData = pixelData
        };

        // The gray buffer is converted from the original bitmap, not from the Bgra32 copy, and
        // only its byte array is kept.
        var gray8 = ConvertToGray8(bitmapSource);
        data.SingleChannelData = gray8.SingleChannelData;

        return data;
    }
    public static ImageData ConvertToGray8(BitmapSource bitmapSource)
    {
        var source = new FormatConvertedBitmap(bitmapSource, PixelFormats.Gray8, null, 0);
        // One byte per pixel, so the stride equals the width.
        int stride = source.PixelWidth;
        byte[] pixelData = new byte[source.PixelHeight * (stride)];
        source.CopyPixels(pixelData, stride, 0);

        var data = new ImageData()
        {
            XSize = source.PixelWidth,
            YSize = source.PixelHeight,
            SingleChannelData = pixelData
        };
        return data;
    }
}
