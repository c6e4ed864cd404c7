/*
 * Holds one image as an 8-bit single-channel plane plus an optional multi-channel copy, with its
 * size in XSize and YSize. The copy constructor deep-copies both arrays. Resize rescales the
 * single-channel plane through the native P2D library using nearest-neighbour sampling. If a
 * multi-channel copy exists, Resize then rebuilds it from the resized grey plane through a WPF
 * Gray8 bitmap and ImageHelper.ConvertToBgra32.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FenviZo.Plugin.Helper;

namespace FenviZo.Plugin.Model
{
    public class ImageData
    {
        public int XSize { get; set; }
        public int YSize { get; set; }
        /// <summary>
        /// Both arrays start empty rather than null, so Length checks such as the one in Resize
        /// work on a new instance.
        /// </summary>
        public byte[] MultiChannelsData { get; set; } = new byte[0];
        public byte[] SingleChannelData { get; set; } = new byte[0];
        public ImageData()
        {

        }

        public ImageData(ImageData copy)
        {
            XSize = copy.XSize;
            YSize = copy.YSize;
            // New arrays are allocated, so later writes into either object's buffers do not show
            // up in the other.
            MultiChannelsData = new byte[copy.MultiChannelsData.Length];
            SingleChannelData = new byte[copy.SingleChannelData.Length];
            Array.Copy(copy.MultiChannelsData, MultiChannelsData, MultiChannelsData.Length);
            Array.Copy(copy.SingleChannelData, SingleChannelData, SingleChannelData.Length);
        }


        public void Resize(int width, int height)
        {
            // When the size is unchanged, the method returns early and leaves both buffers
            // untouched.
            if (this.XSize == width && this.YSize == height)
            {
                return;
            }
            {
                //src
                int src_p2d_image = P2DCommandProvider.CreateImage();
                // The array is pinned because the native image keeps its address in data_buf; it
                // stays pinned until the resize has read it.
                GCHandle pArrayHandle = GCHandle.Alloc(this.SingleChannelData, GCHandleType.Pinned);
                IntPtr pArray = pArrayHandle.AddrOfPinnedObject();

                P2DCommandProvider.P2dInfo pInfo = new P2DCommandProvider.P2dInfo();
                pInfo.x_size = this.XSize;
                pInfo.y_size = this.YSize;
                pInfo.x_physical_um = 1.0F;
                pInfo.y_physical_um = 1.0F;
                // line_bytes equals XSize, so rows must be tightly packed and SingleChannelData
                // must hold at least XSize × YSize bytes.
                pInfo.line_bytes = this.XSize;
                pInfo.data_buf = pArray;
                pInfo.pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U;
                pInfo.valid_bits = 8;
                pInfo.channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1;

                P2DCommandProvider.InitImageExternal(src_p2d_image, ref pInfo);

                //dst
                byte[] dest = new byte[width * height];
                // dest holds one byte per pixel of the target size; for example, resizing to 2×1
                // gives a 2-byte buffer.
                int dst_p2d_image = P2DCommandProvider.CreateImage();
                GCHandle pArrayDstHandle = GCHandle.Alloc(dest, GCHandleType.Pinned);
                IntPtr pArrDst = pArrayDstHandle.AddrOfPinnedObject();

                P2DCommandProvider.P2dInfo pInfoDst = new P2DCommandProvider.P2dInfo();
                pInfoDst.x_size = width;
                pInfoDst.y_size = height;
                pInfoDst.x_physical_um = 1.0F;
                pInfoDst.y_physical_um = 1.0F;
                pInfoDst.line_bytes = width;
                pInfoDst.data_buf = pArrDst;
                pInfoDst.pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U;
                pInfoDst.valid_bits = 8;
                pInfoDst.channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1;

                P2DCommandProvider.InitImageExternal(dst_p2d_image, ref pInfoDst);

                {
                    var pSrc = new P2DCommandProvider.P2dPoint() { x = 0, y = 0 };
                    var srcRegion = new P2DCommandProvider.P2dRegion() { w = this.XSize, h = this.YSize };

                    var pDst = new P2DCommandProvider.P2dPoint() { x = 0, y = 0 };
                    var dstRegion = new P2DCommandProvider.P2dRegion() { w = width, h = height };

                    // Nearest sampling copies existing grey levels instead of blending
                    // neighbouring ones.
                    P2DCommandProvider.Resize(
                        src_p2d_image,
                        pSrc,
                        srcRegion,
                        dst_p2d_image,
                        pDst, dstRegion,
                        P2DCommandProvider.P2dInterpolationType.P2D_Nearest);

                    this.XSize = width;
                    this.YSize = height;
                    // The result is copied into a fresh array, and dest itself is not kept.
                    this.SingleChannelData = new byte[dest.Length];
                    Array.Copy(dest, this.SingleChannelData, this.SingleChannelData.Length);
                    // The handles are freed only after the native resize has run, because both
                    // native images point into these pinned arrays.
                    pArrayHandle.Free();
                    pArrayDstHandle.Free();

                    P2DCommandProvider.FreeImage(src_p2d_image);
                    P2DCommandProvider.FreeImage(dst_p2d_image);
                }

                // An empty MultiChannelsData stays empty. Otherwise it is rebuilt from the new
                // grey plane, so any earlier colour content is not kept.
                if (this.MultiChannelsData.Length != 0)
                {
                    // A stride of XSize matches Gray8's one byte per pixel, and 96 dpi is the WPF
                    // default.
                    var bitmap = System.Windows.Media.Imaging.BitmapSource.Create(
                    XSize,
                    YSize,
                    96,
                    96,
                    System.Windows.Media.PixelFormats.Gray8,
                    null,
                    SingleChannelData,
                    XSize);

                    ImageData imageData = ImageHelper.ConvertToBgra32(bitmap);
                    MultiChannelsData = new byte[imageData.MultiChannelsData.Length];
                    Array.Copy(imageData.MultiChannelsData, MultiChannelsData, MultiChannelsData.Length);
                }
            }
        }
    }
}
