// Stand-in for Prism (not served here): the event aggregator that hands out one event object per type.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        // The context of the thread that creates the aggregator (the UI thread in the program, none in tests).
        private readonly SynchronizationContext? _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase? existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
