using Prism.Mvvm;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Shared.Common
{
    /// <summary>A device as the device lists show it.</summary>
    public class DeviceDetail : BindableBase
    {
        private readonly DeviceInfo _info;
        private string? _friendlyName;
        private bool _isConnected;

        public DeviceDetail(DeviceInfo info)
        {
            _info = info;
        }

        public string SerialNumber => _info.SerialNumber;

        public string Description => _info.Product;

        public string Port => _info.Port;

        public string? FriendlyName
        {
            get => _friendlyName;
            set => SetProperty(ref _friendlyName, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        /// <summary>Asked of the device's factory on each use, since that switches the plug-in to this device.</summary>
        public DevicePlugin Plugin =>
            _info.CreatePlugin?.Invoke() ?? throw new InvalidOperationException(SerialNumber + " has no plug-in");

        public DeviceDetail Clone()
        {
            return new DeviceDetail(_info) { FriendlyName = FriendlyName, IsConnected = IsConnected };
        }
    }
}
