/*
 * A Prism pub/sub event with no payload, published through the event aggregator.
 */
using Prism.Events;

namespace FenviZo.Plugin.EventHandler
{
    public class UpdatePreviewImageEvent : PubSubEvent
    {
    }
}
