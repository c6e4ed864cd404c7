// Stand-in for Prism (not served here): events with and without a payload.
namespace Prism.Events
{
    /// <summary>The subscribe forms shared by PubSubEvent and PubSubEvent&lt;T&gt;.</summary>
    public abstract class PubSubEventBase<TAction> : EventBase where TAction : Delegate
    {
        /// <summary>
        /// Returns nothing, unlike Prism, whose Subscribe gives a SubscriptionToken to unsubscribe
        /// with; no filter overloads exist here.
        /// </summary>
        public void Subscribe(TAction action)
        {
            InternalSubscribe(action, ThreadOption.PublisherThread, false);
        }

        public void Subscribe(TAction action, ThreadOption threadOption)
        {
            InternalSubscribe(action, threadOption, false);
        }

        public void Subscribe(TAction action, bool keepSubscriberReferenceAlive)
        {
            InternalSubscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public void Subscribe(TAction action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);
        }

        public void Unsubscribe(TAction action)
        {
            InternalUnsubscribe(action);
        }
    }

    public class PubSubEvent : PubSubEventBase<Action>
    {
        public void Publish()
        {
            InternalPublish(action => ((Action)action)());
        }
    }

    public class PubSubEvent<TPayload> : PubSubEventBase<Action<TPayload>>
    {
        public void Publish(TPayload payload)
        {
            InternalPublish(action => ((Action<TPayload>)action)(payload));
        }
    }
}
