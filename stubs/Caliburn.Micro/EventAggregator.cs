// Stand-in for Caliburn.Micro v3 (not served by any registry here): the event aggregator and
// the IHandle interfaces its subscribers implement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>Marker for subscribers.</summary>
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    /// <summary>
    /// Unlike the Caliburn.Micro v3 interface, this one has no HandlerExistsFor(Type) member.
    /// </summary>
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);

        /// <summary>Delivers the message through <paramref name="marshal"/> (e.g. to the UI thread).</summary>
        void Publish(object message, Action<Action> marshal);
    }

    /// <summary>
    /// Holds subscribers weakly. A message goes to every IHandle&lt;T&gt; of a subscriber whose T
    /// the message's type is assignable to, so one subscriber may get it several times. A
    /// subscriber removed while a message is being delivered gets nothing more.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        readonly List<Subscription> subscriptions = new List<Subscription>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (subscriptions)
            {
                if (subscriptions.Any(s => s.Holds(subscriber))) return;
                subscriptions.Add(new Subscription(subscriber));
            }
        }

        public virtual void Unsubscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (subscriptions)
            {
                foreach (var s in subscriptions.Where(s => s.Holds(subscriber)).ToList())
                {
                    s.Removed = true;
                    subscriptions.Remove(s);
                }
            }
        }

        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (marshal == null) throw new ArgumentNullException(nameof(marshal));

            Subscription[] snapshot;
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.IsDead);
                snapshot = subscriptions.ToArray();
            }

            var messageType = message.GetType();
            marshal(() =>
            {
                foreach (var subscription in snapshot)
                    subscription.Deliver(message, messageType);
            });
        }

        sealed class Subscription
        {
            readonly WeakReference reference;
            readonly KeyValuePair<Type, MethodInfo>[] handlers;   // message type -> IHandle<T>.Handle
            public volatile bool Removed;

            public Subscription(object subscriber)
            {
                reference = new WeakReference(subscriber);
                handlers = subscriber.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .Select(i => new KeyValuePair<Type, MethodInfo>(i.GetGenericArguments()[0], i.GetMethod("Handle")))
                    .ToArray();
            }

            public bool IsDead => reference.Target == null;

            public bool Holds(object subscriber) => ReferenceEquals(reference.Target, subscriber);

            public void Deliver(object message, Type messageType)
            {
                var target = reference.Target;
                if (target == null) return;
                foreach (var handler in handlers)
                {
                    if (Removed) return;
                    if (!handler.Key.IsAssignableFrom(messageType)) continue;
                    // Caliburn.Micro's aggregator calls Invoke without unwrapping, so a handler's
                    // exception reaches the publisher wrapped in a TargetInvocationException; this
                    // stub rethrows the handler's own exception instead.
                    try
                    {
                        handler.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only two of Caliburn.Micro's publish helpers are here; PublishOnBackgroundThread,
    /// BeginPublishOnUIThread and PublishOnUIThreadAsync are absent.
    /// </summary>
    public static class EventAggregatorExtensions
    {
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }

        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }
    }
}
