using Thorlabs.PluginInterfaces;

namespace FenviZo.Shared.Common
{
    /// <summary>A device a plug-in found.</summary>
    public class DeviceInfo
    {
        public string SerialNumber { get; set; } = string.Empty;

        public string Product { get; set; } = string.Empty;

        public string Manufactory { get; set; } = string.Empty;

        public string Port { get; set; } = string.Empty;

        /// <summary>Creates the plug-in that drives this device; null where no plug-in belongs to it.</summary>
        public Func<DevicePlugin>? CreatePlugin { get; set; }
    }
}
