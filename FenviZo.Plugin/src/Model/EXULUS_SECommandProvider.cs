/*
 * Declares P/Invoke entry points into four native libraries (displayer, CGH calculation, device
 * control and pattern generation) and exposes them through static EXULUS_SE_ wrapper methods. Most
 * wrappers pass their arguments straight through. The flip wrappers convert between bool and the
 * native int, and the buffer wrappers choose either the byte[] overload or the IntPtr overload.
 * Every import uses the Cdecl calling convention, so the native exports must match it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// This class encapsulates all "EXULUS_SE_Control.dll" interfaces.
/// </summary>
namespace FenviZo.Plugin.Model
{
    public class EXULUS_SECommandProvider
    {
        /// <summary>
        /// Every import in the D2D region uses this name; DllImport loads the library through the
        /// normal DLL search path on the first call.
        /// </summary>
        private const string DLL_PATH = "D2D_DISPLAY.dll";

        /// <summary>
        /// Every import in the CGH region uses this name.
        /// </summary>
        private const string CGH_DLL_PATH = "cgh_lib.dll";

        private const string EXULUES_Control_DLL = "EXULUS_SE_Control.dll";

        private const string PATTERN_DLL_PATH = "SLM2D_Patterns.dll";

       #region  D2D

        /// <summary>
        /// Returns an opaque native pointer, which is passed back as the first argument to the
        /// other displayer imports, including DestroyD2DDisplayer.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateD2DDisplayer(int adapterId, int monitorId);

        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyD2DDisplayer(IntPtr displayer);

        /// <summary>
        /// This overload takes raw memory, so the caller must keep that memory valid for the call.
        /// The byte[] overload below has the marshaller pin the array for the duration of the call.
        /// stride is passed through without any check.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DisplayImage(IntPtr displayer, IntPtr data, int width, int height, int stride);

        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DisplayImage(IntPtr displayer, byte[] data, int width, int height, int stride);

        /// <summary>
        /// width and height are passed by reference so the native side can write them; after the
        /// call they hold whatever it left there.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetD2DDisplayerSize(IntPtr displayer, ref int width, ref int height);

        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetD2DDisplayerScreenID(IntPtr displayer, ref int adapterId, ref int monitorId);

        /// <summary>
        /// deviceInfo is marshalled as an ANSI string, which is the DllImport default, and the bool
        /// return is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDefaultID(string deviceInfo, ref int adapterId, ref int monitorId);

        /// <summary>
        /// The native side writes into b but receives no length, so the array must already be large
        /// enough for what it writes.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetDisplayMonitors(byte[] b);
        #endregion

        #region CGH

        /// <summary>
        /// This call takes the full geometry each time and no handle, unlike cgh_core_calc.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_calc_ext(int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth, IntPtr buffer, float stroke_m);

        /// <summary>
        /// [Out] marks the array as filled by the native side; its length is not passed, so the
        /// caller must size it for the output.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_calc_ext(int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth, [Out] byte[] buffer, float stroke_m);

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_image_resize(IntPtr src_buf, int src_width, int src_height, IntPtr dst_buf, int dst_width, int dst_height, int mode, byte background_color = 0);

        /// <summary>
        /// background_color is optional, so when a caller leaves it out the compiler passes 0 at
        /// the call site; mode is passed to the native resize unchanged.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_image_resize(byte[] src_buf, int src_width, int src_height, [Out] byte[] dst_buf, int dst_width, int dst_height, int mode, byte background_color = 0);

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_update_distance(int hdl, float distance);

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_update_all(int hdl, int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth);

        /// <summary>
        /// This call takes no size, pitch, distance or wavelength, only a handle; those values are
        /// tied to hdl through cgh_core_update_all or cgh_core_update_distance.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_calc(int hdl, IntPtr buffer, float stroke_m);

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_calc(int hdl, [Out] byte[] buffer, float stroke_m);

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_lib_init();

        /// <summary>
        /// Returns an int handle that the update, calc and close calls take.
        /// </summary>
        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_create();

        [DllImport(EXULUS_SECommandProvider.CGH_DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int cgh_core_close(int hdl);

        #endregion

        #region DRV

        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceCount();

        /// <summary>
        /// sn is marshalled as an ANSI string. EXULUS_SEDataService stores the int result as its
        /// device handle and treats negative values as a failed open.
        /// </summary>
        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OpenDevice(string sn);

        /// <summary>
        /// The native side writes into the StringBuilder's buffer, so the caller must give it
        /// enough Capacity before the call.
        /// </summary>
        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceSerialNumber(int id, StringBuilder buffer);

        /// <summary>
        /// bufferLength is a single byte passed by reference, so it can only express lengths from 0
        /// to 255, and the native side may write it back.
        /// </summary>
        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceProductString(int id, StringBuilder buffer, ref byte bufferLength);

        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseDevice(int hdl);

        /// <summary>
        /// The native flag is an int; the EXULUS_SE_ wrappers convert from bool, passing 1 for true
        /// and 0 for false.
        /// </summary>
        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetHorizontalFlip(int hdl, int flip);

        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetVerticalFlip(int hdl, int flip);

        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHorizontalFlip(int hdl, ref int flip);

        [DllImport("EXULUS_SE_Control.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetVerticalFlip(int hdl, ref int flip);

        #endregion

        #region SLM2D_Patterns

        /// <summary>
        /// GenerateTilt is the only import in this region that takes an IntPtr buffer; the other
        /// generators take a byte[] that the marshaller pins.
        /// </summary>
        [DllImport("SLM2D_Patterns.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateTilt(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double lambda,
            double angleX,
            double angleY,
            IntPtr buffer);

        [DllImport("SLM2D_Patterns.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateDiffraction(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double lambda,
            double devAngleD,
            double rotAngleD,
            [Out] byte[] buffer);

        [DllImport("SLM2D_Patterns.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateFresnelLens(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double focalLength,
            double lambda,
            double designLambda,
            double designWaveCount,
            [Out] byte[] buffer);

        /// <summary>
        /// The vortex generator takes an integer order and no pixel pitch, unlike the other
        /// generators.
        /// </summary>
        [DllImport("SLM2D_Patterns.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateVortex(
            int panelWidth,
            int panelHeight,
            int order,
            double lambda,
            double designLambda,
            double designWaveCount,
            [Out] byte[] buffer);

        [DllImport("SLM2D_Patterns.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateCubicPhase(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double alpha,
            double lambda,
            double designLambda,
            double designWaveCount,
            [Out] byte[] buffer);

        #endregion


        public static int DeviceClose(int hdl)
        {
            return 0;
        }

        public static int DeviceGet(int hdl, string str, byte[] b)
        {
            b[0] = 1;
            return 0;
        }

        /// <summary>
        /// Copies a fixed comma-separated text into b, encoded with Encoding.Default, and returns 2
        /// without calling any native library. Array.Copy throws if b is shorter than the encoded
        /// text.
        /// </summary>
        public static int DeviceList(byte[] b, int var)
        {
            string data = "SN123456,v123456&p123456&EXULUS-SE&Thorlabs&COM1&COM,SN654321,v654321&p654321&EXULUS-SE&Thorlabs&COM2&COM,";
            byte[] buffer = Encoding.Default.GetBytes(data);
            Array.Copy(buffer, b, buffer.Length);
            return 2;
        }

        public static int DeviceOpen(string serialNo, int nBaud, int timeout)
        {
            return 0;
        }

        public static int DevicePurge(int hdl, int flag)
        {
            return 0;
        }

        public static int DeviceRead(int hdl, byte[] b, int limit)
        {
            return 0;
        }

        public static int DeviceSet(int hdl, string b, int var)
        {
            return 0;
        }
        public static int DeviceSetTimeout(int hdl, int time)
        {
            return 0;
        }

        public static int DeviceWrite(int hdl, byte[] b, int size)
        {
            return 0;
        }

        public static int DeviceGetXAxisVoltage(int hdl, ref double voltage)
        {
            voltage=1.2f;
            return 0;
        }

        public static int DeviceSetXAxisVoltage(int hdl, double voltage)
        {
            return 0;
        }

        /// <summary>
        /// From here on, each EXULUS_SE_ method forwards to one import above, so callers get the
        /// same return codes and buffer rules.
        /// </summary>
        public static IntPtr EXULUS_SE_CreateD2DDisplayer(int adapterId, int monitorId)
        {
            return EXULUS_SECommandProvider.CreateD2DDisplayer(adapterId, monitorId);
        }

        public static void EXULUS_SE_DestroyD2DDisplayer(IntPtr displayer)
        {
            EXULUS_SECommandProvider.DestroyD2DDisplayer(displayer);
        }

        /// <summary>
        /// This wrapper uses the byte[] overload, so data is pinned only for the duration of the
        /// call.
        /// </summary>
        public static void EXULUS_SE_DisplayImage(IntPtr displayer, byte[] data, int width, int height, int stride)
        {
            EXULUS_SECommandProvider.DisplayImage(displayer, data, width, height, stride);
        }

        public static void EXULUS_SE_GetD2DDisplayerSize(IntPtr displayer, ref int width, ref int height)
        {
            EXULUS_SECommandProvider.GetD2DDisplayerSize(displayer, ref width, ref height);
        }

        public static void EXULUS_SE_GetD2DDisplayerScreenID(IntPtr displayer, ref int adapterId, ref int monitorId)
        {
            EXULUS_SECommandProvider.GetD2DDisplayerScreenID(displayer, ref adapterId, ref monitorId);
        }

        public static bool EXULUS_SE_GetDefaultID(string deviceInfo, ref int adapterId, ref int monitorId)
        {
            return EXULUS_SECommandProvider.GetDefaultID(deviceInfo, ref adapterId, ref monitorId);
        }

        /// <summary>
        /// This wrapper forwards to the IntPtr overload, so buffer must point at memory that the
        /// caller keeps alive and that is large enough for the output.
        /// </summary>
        public static int EXULUS_SE_CGHCoreCalExt(int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth, IntPtr buffer, float stroke_m)
        {
            return EXULUS_SECommandProvider.cgh_core_calc_ext(w_pixel, h_pixel, pix_size_m, distance, wavelenth, buffer, stroke_m);
        }

        /// <summary>
        /// This wrapper uses the byte[] overloads and repeats the default for background_color, so
        /// callers of the wrapper can also leave it out.
        /// </summary>
        public static int EXULUS_SE_CGHImageResize(byte[] src_buf, int src_width, int src_height, byte[] dst_buf, int dst_width, int dst_height, int mode, byte background_color = 0)
        {
            return EXULUS_SECommandProvider.cgh_image_resize(src_buf, src_width, src_height, dst_buf, dst_width, dst_height, mode, background_color);
        }

        public static int EXULUS_SE_CGHCoreUpdateDistance(int hdl, float distance)
        {
            return EXULUS_SECommandProvider.cgh_core_update_distance(hdl, distance);
        }

        public static int EXULUS_SE_CGHCoreUpdateAll(int hdl, int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth)
        {
            return EXULUS_SECommandProvider.cgh_core_update_all(hdl, w_pixel, h_pixel, pix_size_m, distance, wavelenth);
        }

        public static int EXULUS_SE_CGHCoreCalc(int hdl, byte[] buffer, float stroke_m)
        {
            return EXULUS_SECommandProvider.cgh_core_calc(hdl, buffer, stroke_m);
        }

        public static int EXULUS_SE_CGHLibInit()
        {
            return EXULUS_SECommandProvider.cgh_lib_init();
        }

        public static int EXULUS_SE_CGHCoreCreate()
        {
            return EXULUS_SECommandProvider.cgh_core_create();
        }

        public static int EXULUS_SE_CGHCoreClose(int hdl)
        {
            return EXULUS_SECommandProvider.cgh_core_close(hdl);
        }

        public static int EXULUS_SE_GetDeviceCount()
        {
            return EXULUS_SECommandProvider.GetDeviceCount();
        }

        public static int EXULUS_SE_OpenDevice(string sn)
        {
            return EXULUS_SECommandProvider.OpenDevice(sn);
        }

        public static int EXULUS_SE_GetDeviceSerialNumber(int id, StringBuilder buffer)
        {
            return EXULUS_SECommandProvider.GetDeviceSerialNumber(id, buffer);
        }

        public static int EXULUS_SE_GetDeviceProductString(int id, StringBuilder buffer, ref byte bufferLength)
        {
            return EXULUS_SECommandProvider.GetDeviceProductString(id, buffer, ref bufferLength);
        }

        public static void EXULUS_SE_CloseDevice(int hdl)
        {
            EXULUS_SECommandProvider.CloseDevice(hdl);
        }

        /// <summary>
        /// Convert.ToInt32 maps true to 1 and false to 0.
        /// </summary>
        public static int EXULUS_SE_SetHorizontalFlip(int hdl, bool flip)
        {
            return EXULUS_SECommandProvider.SetHorizontalFlip(hdl, Convert.ToInt32(flip));
        }

        public static int EXULUS_SE_SetVerticalFlip(int hdl, bool flip)
        {
            return EXULUS_SECommandProvider.SetVerticalFlip(hdl, Convert.ToInt32(flip));
        }

        public static int EXULUS_SE_GetHorizontalFlip(int hdl, ref bool flip)
        {
            // iflip starts at 0, so flip comes back false if the native call writes nothing, and
            // any nonzero value, such as 2, becomes true. flip is set and the native result is
            // returned as it is, even when that result is nonzero.
            int iflip = 0;
            int result = EXULUS_SECommandProvider.GetHorizontalFlip(hdl, ref iflip);
            flip = Convert.ToBoolean(iflip);
            return result;
        }

        public static int EXULUS_SE_GetVerticalFlip(int hdl, ref bool flip)
        {
            int iflip = 0;
            int result = EXULUS_SECommandProvider.GetVerticalFlip(hdl, ref iflip);
            flip = Convert.ToBoolean(iflip);
            return result;
        }

        public static int EXULUS_SE_GenerateTilt(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double lambda,
            double angleX,
            double angleY,
            IntPtr buffer)
        {
            // This wrapper forwards to the IntPtr overload, so buffer must stay valid and writable
            // for the duration of the call.
            return EXULUS_SECommandProvider.GenerateTilt(panelWidth, panelHeight, pixelPitch, lambda, angleX, angleY, buffer);
        }

        public static int EXULUS_SE_GenerateDiffraction(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double lambda,
            double devAngleD,
            double rotAngleD,
            byte[] buffer)
        {
            // The array overload is used here, so the marshaller pins buffer only for the duration
            // of the call.
            return EXULUS_SECommandProvider.GenerateDiffraction(panelWidth, panelHeight, pixelPitch, lambda, devAngleD, rotAngleD, buffer);
        }

        public static int EXULUS_SE_GenerateFresnelLens(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double focalLength,
            double lambda,
            double designLambda,
            double designWaveCount,
            byte[] buffer)
        {
            return EXULUS_SECommandProvider.GenerateFresnelLens(panelWidth, panelHeight, pixelPitch, focalLength, lambda, designLambda, designWaveCount, buffer);
        }

        public static int EXULUS_SE_GenerateVortex(
            int panelWidth,
            int panelHeight,
            int order,
            double lambda,
            double designLambda,
            double designWaveCount,
            byte[] buffer)
        {
            return EXULUS_SECommandProvider.GenerateVortex(panelWidth, panelHeight, order, lambda, designLambda, designWaveCount, buffer);
        }

        public static int EXULUS_SE_GenerateCubicPhase(
            int panelWidth,
            int panelHeight,
            double pixelPitch,
            double alpha,
            double lambda,
            double designLambda,
            double designWaveCount,
            byte[] buffer)
        {
            return EXULUS_SECommandProvider.GenerateCubicPhase(panelWidth, panelHeight, pixelPitch, alpha, lambda, designLambda, designWaveCount, buffer);
        }
    }
}
