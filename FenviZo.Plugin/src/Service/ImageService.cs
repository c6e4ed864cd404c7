/*
 * Keeps one 8-bit single-channel frame the size of the display, applies the current rotation and
 * flip to it through the P2D native image calls, and publishes UpdatePreviewImageEvent after each
 * recomputation. Init must run first, since it reads the display size and allocates the source
 * buffer. Each rotate or flip call changes only the stored rotation and flip state.
 * UpdateTransformedImageData then rebuilds the result from the untouched OriginalImageData, so
 * repeated operations never compound resampling loss. ConvertToBgra32 turns the latest result into
 * a 32-bit buffer for display.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;
using System.Windows.Controls;
using FenviZo.Plugin.EventHandler;
using Prism.Events;
using FenviZo.Plugin.Model;

namespace FenviZo.Plugin.Service
{
    /// <summary>
    /// Holds the source frame and the transform state, and rebuilds the transformed frame whenever
    /// that state changes.
    /// </summary>
    public class ImageService
    {
        #region Private member
        /// <summary>
        /// Source of the display size; SetDataService may replace it after construction.
        /// </summary>
        private EXULUSDataService dataService;
        /// <summary>
        /// Static, so every ImageService publishes through the aggregator passed to the most recent
        /// constructor call.
        /// </summary>
        private static IEventAggregator? eventAggregator;
        /// <summary>
        /// Flip applied after the rotation, so its axes refer to the already rotated picture.
        /// </summary>
        private Flip currentFlipStatus;
        /// <summary>
        /// Quarter-turn index kept in step with currentFlipStatus by the rotate methods.
        /// </summary>
        private ImageRotation currentRotationStatus;
        /// <summary>
        /// Eight-state orientation tag advanced by ConvertGesture on every rotate or flip call.
        /// </summary>
        private GestureType currentGesture;
        #endregion

        #region Properties
        public ImageData OriginalImageData { get; set; }
        /// <summary>
        /// Rebuilt by every UpdateTransformedImageData call; it always holds XSize*YSize bytes,
        /// even when the content is rotated.
        /// </summary>
        public ImageData TransformedImageData { get; private set; }
        /// <summary>
        /// Set only by Init, and only when the display reports a positive size; the native source
        /// image is described with these values.
        /// </summary>
        public int ScreenWidth { get; private set; }
        public int ScreenHeight { get; private set; }
        public string CurrentImageName { get; set; } = string.Empty;
        #endregion

        #region Constructor
        public ImageService(IEventAggregator? ea, EXULUSDataService ds)
        {
            eventAggregator = ea;
            dataService = ds;
        }

        public void SetDataService(EXULUSDataService ds)
        {
            this.dataService = ds;
        }

        /// <summary>
        /// Passes the display size straight through to the data service.
        /// </summary>
        public void GetDisplayerSize(ref int w, ref int h)
        {
            dataService.GetD2DDisplayerSize(ref w, ref h);
        }

        /// <summary>
        /// Both dimensions must be positive. Otherwise the method returns early, leaving the screen
        /// size and both image buffers unset.
        /// </summary>
        public void Init()
        {
            int getWidth = 0, getHeight = 0;
            dataService.GetD2DDisplayerSize(ref getWidth, ref getHeight);
            if (getWidth <= 0 || getHeight <= 0)
            {
                return;
            }

            this.ScreenWidth = getWidth;
            this.ScreenHeight = getHeight;
            OriginalImageData = new ImageData();
            OriginalImageData.XSize = ScreenWidth;
            OriginalImageData.YSize = ScreenHeight;
            // One byte per pixel, starting all zero; for example, 1920x1080 gives 2,073,600 bytes.
            OriginalImageData.SingleChannelData = new byte[OriginalImageData.XSize * OriginalImageData.YSize];

            //Create transformed image data
            TransformedImageData = new ImageData(OriginalImageData);

            // Only the state is reset here; nothing is rendered or published until a transform or
            // update call.
            ResetPosition();
        }

        /// <summary>
        /// Blanks the source frame to zeros at the same size; TransformedImageData and the preview
        /// stay as they were until the next update.
        /// </summary>
        public void Reset()
        {
            OriginalImageData.SingleChannelData = new byte[OriginalImageData.XSize * OriginalImageData.YSize];
        }

        /// <summary>
        /// Returns to the identity transform without recomputing; ResetTransformation adds the
        /// recompute and publish.
        /// </summary>
        public void ResetPosition()
        {
            currentFlipStatus = Flip.None;
            currentRotationStatus = ImageRotation.deg0;
            currentGesture = GestureType.LT;
        }

        public ImageRotation GetRotationStatus()
        {
            return currentRotationStatus;
        }

        public Flip GetFlipStatus()
        {
            return currentFlipStatus;
        }
        #endregion

        #region Rotation and Flip procedure
        public void ResetTransformation()
        {
            ResetPosition();
            UpdateTransformedImageData();
        }

        /// <summary>
        /// A single-axis flip is applied after the rotation, and it reverses the turning direction.
        /// A left turn of the shown picture therefore moves the stored rotation right when Horizon
        /// or Vertical is set. Both behaves like a half turn, which commutes with any rotation, so
        /// it is grouped with None.
        /// </summary>
        public void RotateLeft90()
        {
            currentGesture = ConvertGesture(OperationType.AntClk90);

            ImageRotation originalRotation = currentRotationStatus;
            Flip originalFlip = currentFlipStatus;

            switch (originalFlip)
            {
                case Flip.None:
                case Flip.Both:
                    // Uses the enum's underlying value as a 0–3 index. Turning left from 0 wraps
                    // to 3.
                    int rotation = Convert.ToInt32(originalRotation);
                    rotation = (rotation == 0) ? 3 : rotation - 1;
                    currentRotationStatus = (ImageRotation)rotation;
                    break;
                case Flip.Horizon:
                case Flip.Vertical:
                    // Mirrored case, for example rotation 0 with Flip.Horizon becomes 1, the same
                    // stored change a right turn makes without a flip.
                    int mirroredRotation = Convert.ToInt32(originalRotation);
                    mirroredRotation = (mirroredRotation == 3) ? 0 : mirroredRotation + 1;
                    currentRotationStatus = (ImageRotation)mirroredRotation;
                    break;
            }

            UpdateTransformedImageData();
        }

        /// <summary>
        /// Mirror of RotateLeft90: the index moves up with no flip or Both, and down under a
        /// single-axis flip.
        /// </summary>
        public void RotateRight90()
        {
            currentGesture = ConvertGesture(OperationType.Clk90);

            ImageRotation originalRotation = currentRotationStatus;
            Flip originalFlip = currentFlipStatus;

            switch (originalFlip)
            {
                case Flip.None:
                case Flip.Both:
                    int rotation = Convert.ToInt32(originalRotation);
                    rotation = (rotation == 3) ? 0 : rotation + 1;
                    currentRotationStatus = (ImageRotation)rotation;
                    break;
                case Flip.Horizon:
                case Flip.Vertical:
                    int mirroredRotation = Convert.ToInt32(originalRotation);
                    mirroredRotation = (mirroredRotation == 0) ? 3 : mirroredRotation - 1;
                    currentRotationStatus = (ImageRotation)mirroredRotation;
                    break;
            }

            UpdateTransformedImageData();
        }

        /// <summary>
        /// Toggles only the vertical component of the flip, so calling it twice restores the
        /// previous state; Horizon becomes Both, and Both becomes Horizon.
        /// </summary>
        public void FlipVertical()
        {
            currentGesture = ConvertGesture(OperationType.FlipVertical);

            switch (currentFlipStatus)
            {
                case Flip.None:
                    currentFlipStatus = Flip.Vertical;
                    break;
                case Flip.Horizon:
                    currentFlipStatus = Flip.Both;
                    break;
                case Flip.Vertical:
                    currentFlipStatus = Flip.None;
                    break;
                case Flip.Both:
                    currentFlipStatus = Flip.Horizon;
                    break;
            }

            UpdateTransformedImageData();
        }

        /// <summary>
        /// Toggles only the horizontal component, so Vertical and Both swap, and None and Horizon
        /// swap.
        /// </summary>
        public void FlipHorizontal()
        {
            currentGesture = ConvertGesture(OperationType.FlipHorizontal);

            switch (currentFlipStatus)
            {
                case Flip.None:
                    currentFlipStatus = Flip.Horizon;
                    break;
                case Flip.Horizon:
                    currentFlipStatus = Flip.None;
                    break;
                case Flip.Vertical:
                    currentFlipStatus = Flip.Both;
                    break;
                case Flip.Both:
                    currentFlipStatus = Flip.Vertical;
                    break;
            }

            UpdateTransformedImageData();
        }

        /// <summary>
        /// Transition table over the eight gesture states. Each flip is its own inverse: LT flipped
        /// horizontally gives RT, and RT flipped horizontally gives LT. Clk90 followed by AntClk90
        /// also returns to the start: LT goes to AntRT and back to LT. Four Clk90 steps from LT
        /// cycle through AntRT, RB and AntLB and return to LT.
        /// </summary>
        private GestureType ConvertGesture(OperationType operation)
        {
            // Result if neither the current state nor the operation matches a case.
            GestureType newGesture = GestureType.LT;

            switch (currentGesture)
            {
                case GestureType.LT:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.AntRT;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.AntLB;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.RT;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.LB;
                            break;
                    }
                    break;
                case GestureType.AntLT:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.RT;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.LB;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.AntRT;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.AntLB;
                            break;
                    }
                    break;
                case GestureType.RT:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.AntRB;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.AntLT;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.LT;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.RB;
                            break;
                    }
                    break;
                case GestureType.AntRT:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.RB;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.LT;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.AntLT;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.AntRB;
                            break;
                    }
                    break;
                case GestureType.LB:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.AntLT;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.AntRB;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.RB;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.LT;
                            break;
                    }
                    break;
                case GestureType.AntLB:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.LT;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.RB;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.AntRB;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.AntLT;
                            break;
                    }
                    break;
                case GestureType.RB:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.AntLB;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.AntRT;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.LB;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.RT;
                            break;
                    }
                    break;
                case GestureType.AntRB:
                    switch (operation)
                    {
                        case OperationType.Clk90:
                            newGesture = GestureType.LB;
                            break;
                        case OperationType.AntClk90:
                            newGesture = GestureType.RT;
                            break;
                        case OperationType.FlipHorizontal:
                            newGesture = GestureType.AntLB;
                            break;
                        case OperationType.FlipVertical:
                            newGesture = GestureType.AntRT;
                            break;
                    }
                    break;
            }

            return newGesture;
        }

        /// <summary>
        /// Rebuilds the result from OriginalImageData on every call. It rotates into a buffer with
        /// swapped dimensions when needed, then mirrors that buffer in place. A quarter-turn result
        /// is scaled down and centred on a zeroed landscape frame. Native handles are freed before
        /// their managed arrays are unpinned, and the preview event is published last.
        /// </summary>
        public void UpdateTransformedImageData()
        {
            // The native source image wraps this copy's buffer, so native reads never touch
            // OriginalImageData's own array object.
            ImageData proceedData = new ImageData(OriginalImageData);

            int srcImage = P2DCommandProvider.CreateImage();
            // Pinning keeps the garbage collector from moving the array while the native image
            // holds its address in data_buf.
            GCHandle pinSrcbyte = GCHandle.Alloc(proceedData.SingleChannelData, GCHandleType.Pinned);
            IntPtr srcPtr = pinSrcbyte.AddrOfPinnedObject();
            P2DCommandProvider.P2dInfo srcInfo = new P2DCommandProvider.P2dInfo
            {
                x_size = ScreenWidth,
                y_size = ScreenHeight,
                x_physical_um = 1f,
                y_physical_um = 1f,
                line_bytes = ScreenWidth,
                pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U,
                valid_bits = 8,
                channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1,
                data_buf = srcPtr
            };
            // The source is described with ScreenWidth and ScreenHeight, so its buffer is assumed
            // to be ScreenWidth*ScreenHeight bytes.
            P2DCommandProvider.InitImageExternal(srcImage, ref srcInfo);

            //Create transformed image data
            TransformedImageData = new ImageData(OriginalImageData);

            // Target image wraps the new TransformedImageData buffer, so native writes land
            // directly in the managed result.
            int tfImage = P2DCommandProvider.CreateImage();
            GCHandle pinTFbyte = GCHandle.Alloc(TransformedImageData.SingleChannelData, GCHandleType.Pinned);
            IntPtr tfPtr = pinTFbyte.AddrOfPinnedObject();
            P2DCommandProvider.P2dInfo tfInfo = new P2DCommandProvider.P2dInfo
            {
                x_physical_um = 1f,
                y_physical_um = 1f,
                pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U,
                valid_bits = 8,
                channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1,
                data_buf = tfPtr
            };

            //Resize settings
            bool isRotated = false;

            // No native copy is done for deg0, so that case's pixels come from the ImageData copy
            // made above. The quarter turns swap width and height, which still fits the
            // XSize*YSize buffer: 1920x1080 becomes 1080 wide and 1920 tall, the same 2,073,600
            // bytes.
            switch (currentRotationStatus)
            {
                case ImageRotation.deg0:
                    tfInfo.x_size = OriginalImageData.XSize;
                    tfInfo.y_size = OriginalImageData.YSize;
                    tfInfo.line_bytes = OriginalImageData.XSize;
                    P2DCommandProvider.InitImageExternal(tfImage, ref tfInfo);
                    break;
                case ImageRotation.deg90:
                    tfInfo.x_size = OriginalImageData.YSize;
                    tfInfo.y_size = OriginalImageData.XSize;
                    tfInfo.line_bytes = OriginalImageData.YSize;
                    P2DCommandProvider.InitImageExternal(tfImage, ref tfInfo);
                    // The angle passed to p2d_rotate differs from the enum name, and each case
                    // pairs its angle with its own two coordinates. Change the angle and those
                    // coordinates together.
                    P2DCommandProvider.p2d_rotate(srcImage, tfImage, 270, OriginalImageData.YSize, 0, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                    isRotated = true;
                    break;
                case ImageRotation.deg180:
                    tfInfo.x_size = OriginalImageData.XSize;
                    tfInfo.y_size = OriginalImageData.YSize;
                    tfInfo.line_bytes = OriginalImageData.XSize;
                    P2DCommandProvider.InitImageExternal(tfImage, ref tfInfo);
                    P2DCommandProvider.p2d_rotate(srcImage, tfImage, 180, OriginalImageData.XSize, OriginalImageData.YSize, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                    break;
                case ImageRotation.deg270:
                    tfInfo.x_size = OriginalImageData.YSize;
                    tfInfo.y_size = OriginalImageData.XSize;
                    tfInfo.line_bytes = OriginalImageData.YSize;
                    P2DCommandProvider.InitImageExternal(tfImage, ref tfInfo);
                    P2DCommandProvider.p2d_rotate(srcImage, tfImage, 90, 0, OriginalImageData.XSize, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                    isRotated = true;
                    break;
            }

            // Mirrors the rotated target in place. Horizon uses the vertical axis, swapping left
            // and right; Vertical uses the horizontal axis, swapping top and bottom.
            switch (currentFlipStatus)
            {
                case Flip.Horizon:
                    P2DCommandProvider.p2d_mirrorI(tfImage, P2DCommandProvider.Axis.AxisVertical);
                    break;
                case Flip.Vertical:
                    P2DCommandProvider.p2d_mirrorI(tfImage, P2DCommandProvider.Axis.AxisHorizontal);
                    break;
                case Flip.Both:
                    P2DCommandProvider.p2d_mirrorI(tfImage, P2DCommandProvider.Axis.AxisBoth);
                    break;
                case Flip.None:
                    break;
            }

            //Resize if necessary
            if (isRotated)
            {
                int cutout = P2DCommandProvider.CreateImage();
                // Width YSize*YSize/XSize keeps the portrait aspect at full screen height. For
                // 1920x1080 that is 1080*1080/1920 = 607 (integer division) by 1080. InitImage
                // allocates this image natively, so no managed array is pinned for it.
                P2DCommandProvider.InitImage(cutout, OriginalImageData.YSize * tfInfo.x_size / OriginalImageData.XSize, OriginalImageData.YSize, P2DCommandProvider.P2dDataFormat.P2D_8U, P2DCommandProvider.P2dChannels.P2D_CHANNELS_1, 8);
                P2DCommandProvider.P2dRegion region = new P2DCommandProvider.P2dRegion() { w = tfInfo.x_size, h = tfInfo.y_size };
                P2DCommandProvider.P2dRegion cutregion = new P2DCommandProvider.P2dRegion() { w = OriginalImageData.YSize * tfInfo.x_size / OriginalImageData.XSize, h = OriginalImageData.YSize };
                // Shrinks the whole 1080x1920 rotated frame into the 607x1080 cutout with
                // nearest-neighbour sampling.
                P2DCommandProvider.Resize(tfImage, new P2DCommandProvider.P2dPoint(), region, cutout, new P2DCommandProvider.P2dPoint(), cutregion, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);

                //Create transformed image data
                ImageData temp = new ImageData(OriginalImageData);
                // A fresh zeroed array, so the areas beside the centred cutout stay black.
                temp.SingleChannelData = new byte[temp.SingleChannelData.Length];

                int intermediate = P2DCommandProvider.CreateImage();
                GCHandle pintemp = GCHandle.Alloc(temp.SingleChannelData, GCHandleType.Pinned);
                IntPtr temPtr = pintemp.AddrOfPinnedObject();
                P2DCommandProvider.P2dInfo temInfo = new P2DCommandProvider.P2dInfo
                {
                    x_size = temp.XSize,
                    y_size = temp.YSize,
                    x_physical_um = 1f,
                    y_physical_um = 1f,
                    line_bytes = temp.XSize,
                    pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U,
                    valid_bits = 8,
                    channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1,
                    data_buf = temPtr
                };
                // Wraps the zeroed landscape buffer at the original size, so p2d_copy_rect writes
                // into temp's array.
                P2DCommandProvider.InitImageExternal(intermediate, ref temInfo);

                P2DCommandProvider.P2dPoint pos1 = new P2DCommandProvider.P2dPoint();
                P2DCommandProvider.P2dPoint pos2 = new P2DCommandProvider.P2dPoint();
                // Centres horizontally; for example (1920 - 607) / 2 = 656, while y stays 0
                // because the cutout is full height.
                pos2.x = (OriginalImageData.XSize - cutregion.w) / 2;
                P2DCommandProvider.p2d_copy_rect(cutout, pos1, intermediate, pos2, cutregion);

                // Overwrites the portrait pixels in the still-pinned TransformedImageData array
                // with the letterboxed landscape frame.
                System.Array.Copy(temp.SingleChannelData, TransformedImageData.SingleChannelData, temp.SingleChannelData.Length);
                // Each native image is freed before its wrapped buffer is unpinned, so no native
                // handle outlives the pin.
                P2DCommandProvider.FreeImage(cutout);
                P2DCommandProvider.FreeImage(intermediate);
                pintemp.Free();
            }

            // Same release order for the source and target images: native handles first, then the
            // pins.
            P2DCommandProvider.FreeImage(srcImage);
            P2DCommandProvider.FreeImage(tfImage);
            pinSrcbyte.Free();
            pinTFbyte.Free();

            // Subscribers are told after TransformedImageData holds the final pixels.
            eventAggregator.GetEvent<UpdatePreviewImageEvent>().Publish();
        }

        /// <summary>
        /// Builds a display copy of the current result. The gray bytes are copied into
        /// SingleChannelData, and the 4-byte-per-pixel expansion goes into MultiChannelsData.
        /// </summary>
        public ImageData ConvertToBgra32()
        {
            ImageData output = new ImageData();

            // Stride equals XSize because the gray buffer has one byte per pixel and no row
            // padding.
            var gray8 = BitmapSource.Create(
                TransformedImageData.XSize,
                TransformedImageData.YSize,
                96, 96,
                PixelFormats.Gray8,
                null, //use gray scale
                TransformedImageData.SingleChannelData,
                TransformedImageData.XSize
                );
            // WPF expands each gray value into blue, green and red channels with an opaque alpha.
            var bgra32 = new FormatConvertedBitmap(gray8, PixelFormats.Bgra32, null, 0);
            output.XSize = bgra32.PixelWidth;
            output.YSize = bgra32.PixelHeight;
            output.SingleChannelData = new byte[TransformedImageData.SingleChannelData.Length];
            System.Array.Copy(TransformedImageData.SingleChannelData, output.SingleChannelData, TransformedImageData.SingleChannelData.Length);
            // Four bytes per pixel; for example, 1920x1080 gives a 7680-byte row and an
            // 8,294,400-byte buffer.
            int linesize = bgra32.PixelWidth * 4;
            int bufsize = bgra32.PixelHeight * linesize;
            output.MultiChannelsData = new byte[bufsize];
            bgra32.CopyPixels(output.MultiChannelsData, linesize, 0);
            return output;
        }

        /// <summary>
        /// Replaces the source frame with a copy of src and drops any rotation or flip. The preview
        /// is then recomputed and published showing the new frame untransformed.
        /// </summary>
        public void UpdateOriginalImageData(ImageData src)
        {
            OriginalImageData = new ImageData(src);
            ResetPosition();
            UpdateTransformedImageData();
        }
        #endregion
    }
}
