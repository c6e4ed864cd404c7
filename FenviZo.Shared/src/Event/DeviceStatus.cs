namespace FenviZo.Shared.Event
{
    public enum ConnectState
    {
        Connected,
        Disconnect,
    }

    /// <summary>The state the main view shows; Normal is the default.</summary>
    public enum DeviceState
    {
        Normal,
        Warning,
        Error,
        NoDevice,
    }

    /// <summary>The payload of ConnectDeviceEvent.</summary>
    public class DeviceStatus
    {
        public DeviceStatus(string id, ConnectState state)
        {
            DeviceDetailNo = id;
            State = state;
        }

        /// <summary>The serial number of the device.</summary>
        public string DeviceDetailNo { get; }

        public ConnectState State { get; }
    }
}
