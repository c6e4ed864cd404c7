// Stand-in for Prism (not served here): subscriptions of an event and their delivery.
using System.Reflection;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>Where UIThread subscribers are called; without one they are called directly.</summary>
        public SynchronizationContext? SynchronizationContext { get; set; }

        protected void InternalSubscribe(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
            }
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                int index = _subscriptions.FindIndex(s => s.Matches(action));
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>Calls invoke with each live subscriber's delegate on the thread it asked for.</summary>
        protected void InternalPublish(Action<Delegate> invoke)
        {
            var targets = new List<(Delegate action, ThreadOption threadOption)>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    Delegate? action = _subscriptions[i].GetAction();
                    if (action == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        targets.Insert(0, (action, _subscriptions[i].ThreadOption));
                    }
                }
            }

            SynchronizationContext? context = SynchronizationContext;
            foreach (var (action, threadOption) in targets)
            {
                if (threadOption == ThreadOption.UIThread && context != null)
                {
                    context.Post(_ => invoke(action), null);
                }
                else
                {
                    invoke(action);
                }
            }
        }

        /// <summary>
        /// One subscriber. Unless kept alive (or static), only a weak reference to the delegate's
        /// target is held, so a collected subscriber stops receiving.
        /// </summary>
        private sealed class Subscription
        {
            private readonly Delegate? _action;
            private readonly WeakReference? _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;

            public Subscription(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            {
                _method = action.Method;
                _delegateType = action.GetType();
                ThreadOption = threadOption;
                if (keepSubscriberReferenceAlive || action.Target == null)
                {
                    _action = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                }
            }

            public ThreadOption ThreadOption { get; }

            /// <summary>The delegate to call, or null once the subscriber has been collected.</summary>
            public Delegate? GetAction()
            {
                if (_action != null)
                {
                    return _action;
                }
                object? target = _target!.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }

            public bool Matches(Delegate action)
            {
                object? target = _action != null ? _action.Target : _target!.Target;
                return action.Method == _method && ReferenceEquals(action.Target, target);
            }
        }
    }
}
