using FenviZo.Shared.Common;

namespace FenviZo.Shared.Interfaces
{
    /// <summary>The devices of all plug-ins, as the shell's device dialogs use them.</summary>
    public interface ICommonServices
    {
        List<DeviceDetail> GetAllDevicesDetailList();

        void ConnectDevice(string serialNumber);

        void DisconnectDevice(string serialNumber);
    }
}
