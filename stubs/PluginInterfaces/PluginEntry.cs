// Stand-in for the host program's plug-in interface library: the entry point the host creates a plug-in from.
namespace Thorlabs.PluginInterfaces
{
    public abstract class PluginEntry
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>Puts the serial numbers of the attached devices, joined by ",", in devices and returns their count.</summary>
        public abstract int GetAvailableDevices(out string devices);
    }
}
