// Stand-in for the host program's plug-in interface library: a plug-in and its parts.
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    public interface IPlugin
    {
        PluginControler GetControler();
    }

    public abstract class DevicePlugin : IPlugin, IDisposable
    {
        public abstract void Dispose();

        public abstract PluginControler GetControler();

        public abstract DeviceSDK GetDeviceSDK();

        public abstract IPluginUI GetPluginUI();
    }

    public interface IPluginUI
    {
        FrameworkElement GetMainView();

        FrameworkElement GetTopView();
    }

    public abstract class PluginControler
    {
        public abstract void Connect(string id);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetLocalization(string lanId);

        /// <summary>Tells the host that the device with this serial number dropped; this stand-in has no host to tell.</summary>
        public void DeviceDropped(string serialNo)
        {
        }
    }

    public abstract class DeviceSDK
    {
        /// <summary>The device's actions as JSON.</summary>
        public abstract string GetActions();

        public abstract void InvokeQueryAction(string actionName, out double returnValue);

        public abstract void InvokeQueryAction(string actionName, out string returnValue);

        public abstract void InvokeNonQueryAction(string actionName, double paramValue);

        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }
}
