/*
 * A Prism pub/sub event that carries a boolean payload through the aggregator.
 */
using Prism.Events;

namespace FenviZo.Plugin.EventHandler
{
    public class UpdateExpanderStateEvent : PubSubEvent<bool>
    {
    }
}
