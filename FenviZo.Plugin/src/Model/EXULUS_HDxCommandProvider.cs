/*
 * Exposes a native control library for a display device as C# static methods, mapped by P/Invoke
 * with the Cdecl calling convention. The private externs match the library's exported names and
 * pass byte flags. The public wrappers pass their arguments through and convert those byte flags
 * to and from bool. Every wrapper returns the native integer result unchanged, so callers must
 * interpret the status codes themselves. Except for list, open and is_open, which take a
 * serial-number buffer or string, every call takes an int handle as its first argument.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace FenviZo.Plugin.Model
{
    public static class EXULUS_HDxCommandProvider
    {
        /// <summary>
        /// Resolved by the runtime's normal native library search when the first call is made. A
        /// missing library surfaces as an exception on that call rather than at load time.
        /// </summary>
        private const string DLL_PATH = "EXULUS_HD_Control.dll";

        #region device operation

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int list(StringBuilder serial_no, int length);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int open(string serial_no, int n_baud, int timeout);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_open(string serial_no);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int close(int hdl);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_timeout(int hdl, int time);

        #endregion
        #region communication
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int check_communication(int hdl, ref byte ack_code);

        #endregion
        #region screen flip
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_screen_horizontal_flip(int hdl, ref byte flip);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_screen_horizontal_flip(int hdl, byte flip);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_screen_vertical_flip(int hdl, ref byte flip);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_screen_vertical_flip(int hdl, byte flip);
        #endregion
        #region phase stroke
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_phase_stroke_mode(int hdl, ref byte location);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_phase_stroke_mode(int hdl, byte location);
        #endregion
        #region test pattern
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_test_pattern_status(int hdl, ref byte status);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_test_pattern_status(int hdl, byte status);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int save_default_setting(int hdl);
        #endregion

        /// <summary>
        /// Pass-through to list. The serial numbers are written into the caller's buffer, and the
        /// return value is the native result.
        /// </summary>
        public static int EXULUS_HDx_List(StringBuilder serialNo, int length)
        {
            return list(serialNo, length);
        }
        public static int EXULUS_HDx_Open(string serialNo, int nBaud, int timeout)
        {
            return open(serialNo, nBaud, timeout);
        }
        public static int EXULUS_HDx_IsOpen(string serialNo)
        {
            return is_open(serialNo);
        }

        public static int EXULUS_HDx_Close(int hdl)
        {
            return close(hdl);
        }
        public static int EXULUS_HDx_SetTimeout(int hdl, int time)
        {
            return set_timeout(hdl, time);
        }
        public static int EXULUS_HDx_CheckCommunication(int hdl, ref byte ackCode)
        {
            return check_communication(hdl, ref ackCode);
        }
        /// <summary>
        /// The flag starts at 0, so if the native call does not write it, the result reads as
        /// false. Any nonzero byte maps to true.
        /// </summary>
        public static int EXULUS_HDx_GetScreenHorizontalFlip(int hdl, ref bool flip)
        {
            byte flipByte = 0;
            var ret = get_screen_horizontal_flip(hdl, ref flipByte);
            flip = flipByte != 0;
            return ret;
        
        }
        public static int EXULUS_HDx_SetScreenHorizontalFlip(int hdl, bool flip)
        {
            // Maps true to 1 and false to 0, the inverse of the getter's nonzero test.
            return set_screen_horizontal_flip(hdl, flip == true ? (byte)1 : (byte)0);
        }

        public static int EXULUS_HDx_GetScreenVerticalFlip(int hdl, ref bool flip)
        {
            byte flipByte = 0;
            var ret = get_screen_vertical_flip(hdl, ref flipByte);
            flip = flipByte != 0;
            return ret;

        }
        public static int EXULUS_HDx_SetScreenVerticalFlip(int hdl, bool flip)
        {
            return set_screen_vertical_flip(hdl, flip == true ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// A nonzero native byte reads as half-wave mode. Zero reads as the other mode.
        /// </summary>
        public static int EXULUS_HDx_GetPhaseStrokeMode(int hdl, ref bool isHalfWave)
        {
            byte isHalfWaveByte = 0;
            var ret = get_phase_stroke_mode(hdl, ref isHalfWaveByte);
            isHalfWave = isHalfWaveByte != 0;
            return ret;

        }
        public static int EXULUS_HDx_SetPhaseStrokeMode(int hdl, bool isHalfWave)
        {
            return set_phase_stroke_mode(hdl, isHalfWave == true ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Same conversion as the flip getters, where any nonzero status means enabled.
        /// </summary>
        public static int EXULUS_HDx_GetTestPatternStatus(int hdl, ref bool enabled)
        {
            byte enabledByte = 0;
            var ret = get_test_pattern_status(hdl, ref enabledByte);
            enabled = enabledByte != 0;
            return ret;

        }
        public static int EXULUS_HDx_SetTestPatternStatus(int hdl, bool enabled)
        {
            return set_test_pattern_status(hdl, enabled == true ? (byte)1 : (byte)0);
        }
        /// <summary>
        /// Pass-through with no arguments beyond the handle, which saves the device's current
        /// settings as its defaults.
        /// </summary>
        public static int EXULUS_HDx_SaveDefaultSetting(int hdl)
        {
            return save_default_setting(hdl);
        }
    }

}
