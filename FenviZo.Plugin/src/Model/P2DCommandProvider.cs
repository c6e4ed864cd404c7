/*
 * Declares Cdecl P/Invoke bindings into a native 2D image library, together with the enums and
 * sequential structs its signatures use. Images are addressed by integer handles. CreateImage
 * yields a handle, InitImage or InitImageExternal gives it size, pixel type and channels, the
 * processing calls read and write through handles, and FreeImage releases it. The setup calls and
 * Resize return an int status, while every p2d_-named call returns a single byte. The struct
 * layouts and enum values cross the boundary by value or by ref, so they must match the native
 * definitions field for field and number for number.
 */
using System.Runtime.InteropServices;

namespace FenviZo.Plugin.Model;
public class P2DCommandProvider
{
    /// <summary>
    /// Loaded through the normal DLL search on the first call to any binding.
    /// </summary>
    const string LibraryPath = "p2d_lib.dll";

    /// <summary>
    /// 创建2D图像
    /// </summary>
    /// <returns>图像句柄 :>=0 false </returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_create_image")]
    public static extern int CreateImage();

    /// <summary>
    /// 初始化2d图像
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_init_image")]
    public static extern int InitImage(int hdl, int x, int y, P2dDataFormat px_type, P2dChannels channel, int valid_bits);


    /// <summary>
    /// 初始化2d图像Ex
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_init_image_ex")]
    public static extern int InitImageExternal(int hdl, ref P2dInfo info);

    /// <summary>
    /// 销毁图像并释放资源
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_destroy_image")]
    public static extern int FreeImage(int hdl);


    /// <summary>
    /// 图像指定部分缩放
    /// </summary>
    /// <param name="hdlSrc">源图像句柄</param>
    /// <param name="srcPoint">源图像的start_point</param>
    /// <param name="srcRegion">源图像的寬高</param>
    /// <param name="hdlDst">要縮放的dst img句柄</param>
    /// <param name="dstPoint">要縮放的dst图像的start_point</param>
    /// <param name="dstRegion">要縮放的dst图像的寬高</param>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_resize")]
    public static extern int Resize(int hdlSrc, P2dPoint srcPoint, P2dRegion srcRegion, int hdlDst, P2dPoint dstPoint, P2dRegion dstRegion, P2dInterpolationType interprolationType = P2dInterpolationType.P2D_Nearest);

    /// <summary>
    /// 获取图像存储Buf的地址
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_get_buf")]
    public static extern IntPtr GetBuf(int hdlSrc);

    /// <summary>
    /// 获取图像信息
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_get_info")]
    public static extern int GetInfo(int hdl, ref P2dInfo info);

    /// <summary>
    /// Only the source handle is passed, so the result can only land in that same image. The Axis
    /// values 0, 1 and 2 go across as an int.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_mirrorI")]
    public static extern byte p2d_mirrorI(int hdl_src, Axis flip);

    /// <summary>
    /// No format argument exists, so the target form is whatever the destination handle was
    /// initialized with.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_convert")]
    public static extern byte p2d_convert(int hdl_src, int hdl_dst);

    /// <summary>
    /// The factor is passed by ref, so the native side receives a pointer to a double, not the
    /// value itself.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_mulCI")]

    public static extern byte p2d_mulCI(int hdl_src, ref double val);

    /// <summary>
    /// Only one handle is given, so the shift applies to that image; with integer shifting, a value
    /// of 4000 shifted by 4 becomes 250.
    /// </summary>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_RShiftI")]
    public static extern byte p2d_RShiftI(int hdl_src, int n_bits);

    /// <summary>
    /// 复制图像
    /// </summary>
    /// <param name="hdl_src">源图像句柄</param>
    /// <param name="hdl_dst">目标图像句柄</param>
    /// <returns>成功/失败</returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_copy")]
    public static extern byte p2d_copy(int hdl_src, int hdl_dst);

    /// <summary>
    /// 拷贝图像局部到目标图像局部
    /// </summary>
    /// <param name="hdl_src">源图像句柄</param>
    /// <param name="src_point">源图像局部起始点</param>
    /// <param name="hdl_dst">目标图像句柄</param>
    /// <param name="dst_point">目标图像局部起始点</param>
    /// <param name="region">要拷贝的局部区域大小</param>
    /// <returns>是否拷贝成功</returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_copy_rect")]
    public static extern byte p2d_copy_rect(int hdl_src, P2dPoint src_point, int hdl_dst, P2dPoint dst_point, P2dRegion region);

    /// <summary>
    /// 两张图像相加
    /// </summary>
    /// <param name="hdl_src">源图像句柄（加数）</param>
    /// <param name="hdl_dst">目标图像句柄（被加数）</param>
    /// <returns>是否图像相加成功</returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_addI")]
    public static extern byte p2d_addI(int hdl_src, int hdl_dst);

    /// <summary>
    /// 两张图像相减
    /// </summary>
    /// <param name="hdl_src1">源图像1的句柄（被减数）</param>
    /// <param name="hdl_src2">源图像2的句柄（减数）</param>
    /// <param name="hdl_dst">目标图像的句柄（减得的值）</param>
    /// <returns>是否图像相减成功</returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_sub")]
    public static extern byte p2d_sub(int hdl_src1, int hdl_src2, int hdl_dst);

    /// <summary>
    /// 旋转图像
    /// </summary>
    /// <param name="hdl_src">源图像句柄</param>
    /// <param name="hdl_dst">目标图像的句柄</param>
    /// <param name="angle">旋转的角度</param>
    /// <param name="xShift">图像左右平移</param>
    /// <param name="yShift">图像上下平移</param>
    /// <param name="wrapType">内插类型</param>
    /// <returns>是否旋转成功</returns>
    [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "p2d_rotate")]
    public static extern byte p2d_rotate(int hdl_src, int hdl_dst, double angle, double xShift, double yShift, P2dInterpolationType wrapType);

    /// <summary>
    /// The values are not sequential and are sent as raw ints, so they must stay exactly as listed.
    /// P2D_Hahn is 0, so default(P2dInterpolationType) means Hahn, while Resize defaults explicitly
    /// to P2D_Nearest (1).
    /// </summary>
    public enum P2dInterpolationType
    {
        P2D_Nearest = 1,
        P2D_Linear = 2,
        P2D_Cubic = 6,
        P2D_Lanczos = 16,
        P2D_Hahn = 0,
        P2D_Super = 8
    }

    /// <summary>
    /// Two ints make an 8-byte struct with no padding, passed by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct P2dPoint
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Same 8-byte, two-int layout as P2dPoint, holding width then height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct P2dRegion
    {
        public int w;
        public int h;
    }

    /// <summary>
    /// Four ints in declaration order, 16 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct p2d_rect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    /// <summary>
    /// Implicit values 0, 1 and 2; reordering the members would change what the native side
    /// receives.
    /// </summary>
    public enum Axis
    {
        AxisHorizontal,
        AxisVertical,
        AxisBoth
    }

    /// <summary>
    /// On x64 the eight 4-byte fields (enums are int-sized) fill offsets 0 to 31. data_buf then
    /// sits at offset 32 on an 8-byte boundary, so the struct totals 40 bytes. InitImageExternal
    /// and GetInfo pass it by ref, so any field change shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack =8)]
    public struct P2dInfo
    {
        public int x_size;
        public int y_size;
        public float x_physical_um;
        public float y_physical_um;
        public int line_bytes;
        public P2dDataFormat pix_type;
        public int valid_bits;
        public P2dChannels channels;
        // pointer
        public IntPtr data_buf;
    }
    /// <summary>
    /// Values start at 1, so a zero-initialized P2dInfo holds a pix_type that matches no member.
    /// </summary>
    public enum P2dDataFormat
    {
        P2D_8U = 1,
        P2D_16U = 2,
        P2D_16S = 3,
        P2D_32F = 4
    };

    /// <summary>
    /// Each member's value equals its channel count, 1 or 3.
    /// </summary>
    public enum P2dChannels
    {
        P2D_CHANNELS_1 = 1,
        P2D_CHANNELS_3 = 3
    }
}
