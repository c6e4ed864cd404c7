/*
 * Serves as the abstract base for SLM device services. It enumerates attached devices, drives a
 * native Direct2D displayer that shows frames on the SLM's monitor, and wraps a native hologram
 * (CGH) core and phase-pattern generators, turning negative native results into exceptions. It
 * also describes a type's exported actions as JSON by reflection. Instance state is two native
 * handles: the displayer handle, which must be created through EnsureD2DDisplayer or
 * CreateD2DDisplayer before DisplayImage shows anything, and the CGH core handle, which
 * CGHCoreCreate sets for the handle-based CGH calls. A static event aggregator links instances to
 * displayer create and destroy events.
 */
using FenviZo.Shared.DeviceDataService;
using FenviZo.Shared.Event;
using Thorlabs.PluginInterfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace FenviZo.Plugin.Model
{
    public abstract class EXULUSDataService : DataService
    {
        /// <summary>
        /// Static, so every instance publishes and unsubscribes through the aggregator given to the
        /// most recently constructed instance.
        /// </summary>
        private static IEventAggregator? eventAggregator;

        /// <summary>
        /// Negative codes are failures and SUCCESS is zero; EnsureD2DDisplayer and
        /// CreateD2DDisplayer return these.
        /// </summary>
        public const int ERROR = -1;
        public const int ERROR_NO_POWER = -2;
        public const int ERROR_NO_SLM_SCREEN = -3;
        public const int ERROR_NOT_EXTENDED = -4;
        public const int SUCCESS = 0;

        /// <summary>
        /// IntPtr.Zero means there is no displayer: DisplayImage is then a no-op and
        /// EnsureD2DDisplayer creates one.
        /// </summary>
        protected IntPtr _d2dDisplayerHandle = IntPtr.Zero;
        /// <summary>
        /// -1 means no CGH core; CGHCoreCreate sets a non-negative handle, and only a successful
        /// CGHCoreClose resets it.
        /// </summary>
        private int _cghHandle = -1;

        const uint DISPLAY_DEVICE_ACTIVE = 1;

        /// <summary>
        /// Mirrors the Win32 DISPLAY_DEVICE layout with fixed-length inline strings; cb must hold
        /// the struct size before each EnumDisplayDevices call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public uint StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// With a null lpDevice this enumerates display adapters by index; with an adapter's
        /// DeviceName it enumerates that adapter's monitors. It returns false once the index is
        /// past the last entry.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        public EXULUSDataService(IEventAggregator ea) : base()
        {
            eventAggregator = ea;
            // Each instance subscribes, so one DestroyD2DDisplayerEvent tears down the displayer
            // of every live instance.
            eventAggregator?.GetEvent<DestroyD2DDisplayerEvent>().Subscribe(OnDestroyD2DDisplayerEvent);
        }

        /// <summary>
        /// The finalizer unsubscribes and closes an open CGH core; it does not destroy the
        /// displayer.
        /// </summary>
        ~EXULUSDataService()
        {
            eventAggregator?.GetEvent<DestroyD2DDisplayerEvent>().Unsubscribe(OnDestroyD2DDisplayerEvent);

            if (_cghHandle >= 0)
            {
                CGHCoreClose();
            }
        }

        private void OnDestroyD2DDisplayerEvent()
        {
            DestroyD2DDisplayer();
        }

        /// <summary>
        /// Lists nothing and reports zero devices; TryListAllDevices does the real enumeration
        /// across both device families.
        /// </summary>
        public override int TryListDevice(ref string result)
        {
            return 0;
        }

        /// <summary>
        /// These virtual defaults do nothing or report no flip; device-specific subclasses override
        /// them.
        /// </summary>
        public virtual void PollingCheck()
        {
            // Nothing to do here.
        }

        public virtual void SetHorizontalFlip(bool flip)
        {

        }

        public virtual void SetVerticalFlip(bool flip)
        {

        }

        public virtual bool GetHorizontalFlip()
        {
            return false;
        }

        public virtual bool GetVerticalFlip()
        {
            return false;
        }

        /// <summary>
        /// Builds a comma-separated list and returns the total count. Each SE device adds
        /// "serial,Thorlabs SLM,", then the HDx list is appended as returned, followed by a comma.
        /// For example, two SE devices and one HDx device give a count of 3.
        /// </summary>
        public static int TryListAllDevices(ref string result)
        {
            StringBuilder resultBuilder = new StringBuilder();
            int count = 0;
            int numberSLM = EXULUS_SECommandProvider.GetDeviceCount();

            if (numberSLM > 0)
            {
                // Enumerate devices by serial number, (e.g. 7313-98-17-0110-13)
                for (int i = 0; i < numberSLM; i++)
                {
                    StringBuilder deviceSerial = new StringBuilder(1024);
                    // A failed serial lookup still adds an entry, with an empty serial, so the
                    // count and the entries stay aligned.
                    string sn = EXULUS_SECommandProvider.EXULUS_SE_GetDeviceSerialNumber(i, deviceSerial) == 0 ? deviceSerial.ToString().TrimEnd('\0') : string.Empty;
                    resultBuilder.Append(sn);
                    resultBuilder.Append(',');
                    resultBuilder.Append("Thorlabs SLM");
                    resultBuilder.Append(',');
                }
                count += numberSLM;
            }

            StringBuilder deviceInfo = new StringBuilder(1024);
            // The buffer capacity of 1024 is passed as its length; the return value is taken as
            // the number of HDx devices, and a value of zero or less adds nothing.
            int numberHD = EXULUS_HDxCommandProvider.EXULUS_HDx_List(deviceInfo, deviceInfo.Capacity);

            if (numberHD > 0)
            {
                // Enumerate devices by serial number, (e.g. HDx-10-00001)
                string res = deviceInfo.ToString().TrimEnd('\0');
                resultBuilder.Append(res);
                resultBuilder.Append(',');
                count += numberHD;
            }

            result = resultBuilder.ToString();

            return count;
        }

        public void DestroyD2DDisplayer()
        {
            // Called even when the handle is already zero; afterwards the handle is cleared, so
            // DisplayImage stops drawing until a new displayer is created.
            EXULUS_SECommandProvider.EXULUS_SE_DestroyD2DDisplayer(_d2dDisplayerHandle);

            _d2dDisplayerHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Shows a BGRA32 frame on the SLM screen; nothing happens while there is no displayer.
        /// </summary>
        public void DisplayImage(byte[] data, int width, int height, int stride)
        {
            if (_d2dDisplayerHandle != IntPtr.Zero)
            {
                EXULUS_SECommandProvider.EXULUS_SE_DisplayImage(_d2dDisplayerHandle, data, width, height, stride);
            }
        }

        /// <summary>
        /// Keeps an existing displayer; otherwise needs an extended desktop and the SLM's monitor, and shows on it.
        /// </summary>
        protected int EnsureD2DDisplayer()
        {
            // Checks run in this order: an existing displayer wins, then an extended desktop is
            // required, then the SLM's own monitor must be found.
            if (_d2dDisplayerHandle != IntPtr.Zero)
            {
                return SUCCESS;
            }
            if (!HasSecondPhysicalDisplay())
            {
                return ERROR_NOT_EXTENDED;
            }

            (int adapterId, int monitorId) = GetDefaultID(SerialNO);
            if (adapterId < 0 || monitorId < 0)
            {
                return ERROR_NO_SLM_SCREEN;
            }
            return CreateD2DDisplayer(adapterId, monitorId);
        }

        public void GetD2DDisplayerSize(ref int width, ref int height)
        {
            // The native call writes the size into width and height; with no displayer it receives
            // a zero handle.
            EXULUS_SECommandProvider.EXULUS_SE_GetD2DDisplayerSize(_d2dDisplayerHandle, ref width, ref height);
        }

        /// <summary>
        /// Replaces the displayer with one on the given monitor and tells the views, which re-read its size.
        /// </summary>
        public int CreateD2DDisplayer(int adapterId, int monitorId)
        {
            // The old displayer is released before its handle is overwritten. If creation fails,
            // the handle stays zero and no creation event is published.
            DestroyD2DDisplayer();
            _d2dDisplayerHandle = EXULUS_SECommandProvider.EXULUS_SE_CreateD2DDisplayer(adapterId, monitorId);
            if (_d2dDisplayerHandle == IntPtr.Zero)
            {
                return ERROR;
            }

            // Subscribers are told only after a successful creation, so they can re-read the size
            // of the new displayer.
            eventAggregator?.GetEvent<CreateD2DDisplayerEvent>().Publish();
            return SUCCESS;
        }

        public (int adapterId, int monitorId) GetD2DDisplayerScreenID()
        {
            // The -1 defaults are returned unchanged if the native call writes nothing.
            int adapterId = -1;
            int monitorId = -1;
            EXULUS_SECommandProvider.EXULUS_SE_GetD2DDisplayerScreenID(_d2dDisplayerHandle, ref adapterId, ref monitorId);
            return (adapterId, monitorId);
        }

        public (int, int) GetDefaultID(string deviceInfo)
        {
            int adapterId = -1;
            int monitorId = -1;

            EXULUS_SECommandProvider.EXULUS_SE_GetDefaultID(deviceInfo, ref adapterId, ref monitorId);

            return (adapterId, monitorId);
        }

        public string GetDisplayMonitors()
        {
            // The native side fills a fixed 1024-byte buffer. The whole buffer is decoded as
            // UTF-8, and the text is then cut at the first NUL.
            int bufferSize = 1024;
            byte[] buffer = new byte[bufferSize];
            EXULUS_SECommandProvider.GetDisplayMonitors(buffer);

            // 将 byte 数组转换为字符串
            string result = Encoding.UTF8.GetString(buffer, 0, bufferSize);
            // 去除末尾的空字符
            int index = result.IndexOf('\0');
            // With no NUL anywhere, all 1024 decoded bytes are returned as they are.
            if (index < 0) {
                return result;
            }
            return result.Substring(0, index);
        }

        public int CGHCoreCreate()
        {
            // Library initialisation must report a positive value and the core handle must be
            // non-negative; otherwise the result is -1 and any stored handle is left as the native
            // call set it.
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHLibInit() > 0)
            {
                _cghHandle = EXULUS_SECommandProvider.EXULUS_SE_CGHCoreCreate();
                if (_cghHandle >= 0)
                {
                    return 0;
                }
            }

            return -1;
        }

        public int CGHCoreClose()
        {
            // The native close runs only for a valid handle. The handle is cleared only when the
            // close reports success, so a failed close leaves it set for the finalizer to retry.
            if (_cghHandle >= 0 && EXULUS_SECommandProvider.EXULUS_SE_CGHCoreClose(_cghHandle) > 0)
            {
                _cghHandle = -1;
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Takes no core handle: every optical parameter is passed on each call, and the result is
        /// written into the unmanaged buffer.
        /// </summary>
        public void CGHCoreCalExt(int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth, IntPtr buffer, float stroke_m)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHCoreCalExt(w_pixel, h_pixel, pix_size_m, distance, wavelenth, buffer, stroke_m) < 0)
            {
                throw new Exception("CGHCoreCalExt Failed");
            }
        }

        /// <summary>
        /// Also handle-free; it writes the resized image into dst_buf, and background_color
        /// defaults to 0.
        /// </summary>
        public void CGHImageResize(byte[] src_buf, int src_width, int src_height, byte[] dst_buf, int dst_width, int dst_height, int mode, byte background_color = 0)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHImageResize(src_buf, src_width, src_height, dst_buf, dst_width, dst_height, mode, background_color) < 0)
            {
                throw new Exception("CGHImageResize Failed");
            }
        }

        /// <summary>
        /// This and the calls below use the core handle, so CGHCoreCreate must succeed first; any
        /// negative native result becomes an exception.
        /// </summary>
        public void CGHCoreUpdateDistance(float distance)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHCoreUpdateDistance(_cghHandle, distance) < 0)
            {
                throw new Exception("CGHCoreUpdateDistance Failed");
            }
        }

        public void CGHCoreUpdateAll(int w_pixel, int h_pixel, float pix_size_m, float distance, float wavelenth)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHCoreUpdateAll(_cghHandle, w_pixel, h_pixel, pix_size_m, distance, wavelenth) < 0)
            {
                throw new Exception("CGHCoreUpdateAll Failed");
            }
        }

        /// <summary>
        /// Computes into the caller's buffer using the geometry set by CGHCoreUpdateAll or
        /// CGHCoreUpdateDistance.
        /// </summary>
        public void CGHCoreCalc(byte[] buffer, float stroke_m)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_CGHCoreCalc(_cghHandle, buffer, stroke_m) < 0)
            {
                throw new Exception("CGHCoreCalc Failed");
            }
        }

        /// <summary>
        /// The Generate methods fill a caller-sized buffer for the given panel size. Tilt writes to
        /// unmanaged memory, the others to byte arrays; a negative native result throws an
        /// exception naming the method.
        /// </summary>
        public void GenerateTilt(int panelWidth, int panelHeight, double pixelPitch, double lambda, double angleX, double angleY, IntPtr buffer)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_GenerateTilt(panelWidth, panelHeight, pixelPitch, lambda, angleX, angleY, buffer) < 0)
            {
                throw new Exception("GenerateTilt Failed");
            }
        }

        public void GenerateDiffraction(int panelWidth, int panelHeight, double pixelPitch, double lambda, double devAngleD, double rotAngleD, byte[] buffer)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_GenerateDiffraction(panelWidth, panelHeight, pixelPitch, lambda, devAngleD, rotAngleD, buffer) < 0)
            {
                throw new Exception("GenerateDiffraction Failed");
            }
        }

        public void GenerateFresnelLens(int panelWidth, int panelHeight, double pixelPitch, double focalLength, double lambda, double designLambda, double designWaveCount, byte[] buffer)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_GenerateFresnelLens(panelWidth, panelHeight, pixelPitch, focalLength, lambda, designLambda, designWaveCount, buffer) < 0)
            {
                throw new Exception("GenerateFresnelLens Failed");
            }
        }

        public void GenerateVortex(int panelWidth, int panelHeight, int order, double lambda, double designLambda, double designWaveCount, byte[] buffer)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_GenerateVortex(panelWidth, panelHeight, order, lambda, designLambda, designWaveCount, buffer) < 0)
            {
                throw new Exception("GenerateVortex Failed");
            }
        }

        public void GenerateCubicPhase(int panelWidth, int panelHeight, double pixelPitch, double alpha, double lambda, double designLambda, double designWaveCount, byte[] buffer)
        {
            if (EXULUS_SECommandProvider.EXULUS_SE_GenerateCubicPhase(panelWidth, panelHeight, pixelPitch, alpha, lambda, designLambda, designWaveCount, buffer) < 0)
            {
                throw new Exception("GenerateCubicPhase Failed");
            }
        }

        /// <summary>
        /// Counts active monitors across all active adapters and stops at two. For example, one
        /// adapter with monitors at indexes 0 and 1, both active, returns true after index 1.
        /// </summary>
        protected static bool HasSecondPhysicalDisplay()
        {
            int physicalDisplayCount = 0;

            // 枚举显示设备
            DISPLAY_DEVICE device = new DISPLAY_DEVICE();
            // cb tells the API which struct version is passed; without it the call fails.
            device.cb = Marshal.SizeOf(device);
            uint deviceIndex = 0;

            while (EnumDisplayDevices(null, deviceIndex, ref device, 0))
            {
                if ((device.StateFlags & DISPLAY_DEVICE_ACTIVE) != 0)
                {
                    // 查找这个显示设备下的所有显示器
                    DISPLAY_DEVICE monitor = new DISPLAY_DEVICE();
                    monitor.cb = Marshal.SizeOf(monitor);
                    uint monitorIndex = 0;

                    while (EnumDisplayDevices(device.DeviceName, monitorIndex, ref monitor, 0))
                    {
                        if ((monitor.StateFlags & DISPLAY_DEVICE_ACTIVE) != 0)
                        {
                            physicalDisplayCount++;
                        }

                        // Checked after every monitor, so the search ends as soon as a second
                        // active monitor is seen.
                        if (physicalDisplayCount >= 2)
                        {
                            return true;
                        }

                        monitorIndex++;
                        // A fresh struct with cb reset is used for each call, so no fields from
                        // the previous entry carry over.
                        monitor = new DISPLAY_DEVICE();
                        monitor.cb = Marshal.SizeOf(monitor);
                    }
                }

                deviceIndex++;
                device = new DISPLAY_DEVICE();
                device.cb = Marshal.SizeOf(device);
            }

            return false;
        }

        /// <summary>
        /// Finds the public methods of t that carry ExportActionAttribute and describes each one's
        /// name, return type, unit and parameters. The resulting list is returned as indented JSON.
        /// </summary>
        public static string GetActions(Type t)
        {
            List<DeviceAction> actionLst = new List<DeviceAction>();
            MemberInfo[] info = t.GetMethods();
            foreach (MemberInfo i in info)
            {
                var attributes = Attribute.GetCustomAttribute(i, typeof(ExportActionAttribute));
                if (attributes != null)
                {
                    // Supported actions
                    DeviceAction action = new DeviceAction()
                    {
                        Name = i.Name
                    };
                    // GetMethods yields only MethodInfo, so this pattern match always binds for
                    // methods found above.
                    if (i is MethodInfo method)
                    {
                        action.ReturnType = ConvertToBaseType(method.ReturnType);
                        if (attributes is ExportActionAttribute exprotAttr)
                        {
                            action.Unit = exprotAttr.Unit;
                        }
                        action.Parameters = new List<ActionParameter>();
                        foreach (ParameterInfo param in method.GetParameters())
                        {
                            // Every parameter of an exported method needs a ParameterAttribute,
                            // because its fields are read directly.
                            var paramterAttri = (ParameterAttribute)Attribute.GetCustomAttribute(param, typeof(ParameterAttribute));
                            ActionParameter p = new ActionParameter();
                            // An empty or null attribute Name falls back to the parameter's
                            // declared name.
                            if (string.IsNullOrEmpty(paramterAttri.Name))
                            {
                                p.Name = param.Name;
                            }
                            else
                            {
                                p.Name = paramterAttri.Name;
                            }
                            p.Max = paramterAttri.Max;
                            p.Min = paramterAttri.Min;
                            p.Unit = paramterAttri.Unit;
                            p.ParamType = ConvertToBaseType(param.ParameterType);
                            if (p.ParamType == BaseType.eEnum)
                            {
                                var names = Enum.GetNames(param.ParameterType);
                                foreach (var name in names)
                                {
                                    // Writes name and numeric value pairs joined by commas. For
                                    // example, an enum { A = 0, B = 1 } gives "A,0,B,1", and the
                                    // separator is skipped after the last name.
                                    p.EnumDefinition += $"{name},{Convert.ToInt32(Enum.Parse(param.ParameterType, name))}";
                                    if (name != names.Last())
                                    {
                                        p.EnumDefinition += ",";
                                    }
                                }
                            }
                            action.Parameters.Add(p);
                        }
                        actionLst.Add(action);
                    }
                }
            }
            return JsonConvert.SerializeObject(actionLst, Formatting.Indented);
        }

        //C#类型转换为自定义Bundle类型
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void))
            {
                return BaseType.eVoid;
            }
            if (t == typeof(int))
            {
                return BaseType.eInt;
            }
            else if (t == typeof(double))
            {
                return BaseType.eDouble;
            }
            else if (t == typeof(string))
            {
                return BaseType.eString;
            }
            else if (t.IsEnum)
            {
                return BaseType.eEnum;
            }
            else
            {
                throw new Exception("Unknown type");
            }
        }
    }
}
