/*
 * Binds a native x64 LK220 command library to managed code through P/Invoke with the Cdecl
 * convention. Each private extern has a public LK220-prefixed wrapper that forwards its arguments
 * unchanged and returns the native integer status. Close, the setters and GetActualTemp take an
 * int handle, while List, Open, IsOpen and GetPorts work on buffers or serial numbers.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace FenviZo.Plugin.Model;
public static class LK220CommandProvider
{
    /// <summary>
    /// The library is located by the normal DLL search on the first call. A missing or
    /// wrong-bitness file fails at that call, not when the class loads.
    /// </summary>
    const string LibraryPath = "Thorlabs.LK220.CommandLibrary-x64.dll";

    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int List(byte[] b, int size);

    /// <summary>
    /// No CharSet is given, so string arguments are marshaled with the DllImport default, ANSI.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int Open(string serialNo, int nBaud, int timeOut);

    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int IsOpen(string serialNo);

    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int Close(int hdl);

    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SetControlSensorMode(int hdl, int value);

    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int SetExtSensorConstant(int hdl, int value);

    /// <summary>
    /// The native side writes the reading through the ref double, and the return value carries only
    /// the status.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetActualTemp(int hdl, ref double value);

    /// <summary>
    /// No length is passed, so the caller must give the StringBuilder enough Capacity before the
    /// call for whatever the native code writes.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetPorts(StringBuilder serialNo);


    /// <summary>
    /// The array's own length is passed as the buffer size, so a null array throws before the
    /// native call.
    /// </summary>
    public static int LK220List(byte[] b) { return List(b, b.Length); }
    public static int LK220Open(string serialNo, int nBaud, int timeOut) { return Open(serialNo, nBaud, timeOut); }
    public static int LK220IsOpen(string serialNo) { return IsOpen(serialNo); }
    public static int LK220Close(int hdl) { return Close(hdl); }
    public static int LK220SetControlSensorMode(int hdl, int value) { return SetControlSensorMode(hdl, value); }
    public static int LK220SetExtSensorConstant(int hdl, int value) { return SetExtSensorConstant(hdl, value); }
    public static int LK220GetActualTemp(int hdl, ref double value) { return GetActualTemp(hdl, ref value); }
    public static int LK220GetPorts(StringBuilder serialNo) { return GetPorts(serialNo); }
}
