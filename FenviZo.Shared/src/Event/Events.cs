using Prism.Events;

namespace FenviZo.Shared.Event
{
    /// <summary>A device was connected or disconnected.</summary>
    public class ConnectDeviceEvent : PubSubEvent<DeviceStatus>
    {
    }

    /// <summary>A status text for the status bar.</summary>
    public class UpdateStatusEvent : PubSubEvent<string>
    {
    }

    public class SaveProfileEvent : PubSubEvent
    {
    }

    public class LoadProfileEvent : PubSubEvent
    {
    }

    /// <summary>The program ends: the displayer of the device screen is to be destroyed.</summary>
    public class DestroyD2DDisplayerEvent : PubSubEvent
    {
    }

    /// <summary>A displayer of the device screen was created (its size may differ).</summary>
    public class CreateD2DDisplayerEvent : PubSubEvent
    {
    }

    /// <summary>True while a sequence runs.</summary>
    public class UpdateSequenceStateEvent : PubSubEvent<bool>
    {
    }

    /// <summary>The new color style, "Light" or "Dark".</summary>
    public class ThemeChangedEvent : PubSubEvent<string>
    {
    }

    /// <summary>True for the half-wave phase stroke.</summary>
    public class PhaseStrokeModeChangedEvent : PubSubEvent<bool>
    {
    }

    /// <summary>True while the temperature controller is connected.</summary>
    public class LK220ConnectionChangedEvent : PubSubEvent<bool>
    {
    }
}
