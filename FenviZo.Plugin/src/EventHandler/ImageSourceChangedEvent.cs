/*
 * Declares a payload-free Prism pub-sub event, raised and received through an event aggregator.
 */
using Prism.Events;
namespace FenviZo.Plugin.EventHandler
{

    public class ImageSourceChangedEvent : PubSubEvent
    {
    }
}
