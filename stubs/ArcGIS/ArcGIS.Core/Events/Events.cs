// Stands in for ArcGIS.Core.Events.SubscriptionToken and the event base of the ArcGIS Pro SDK: plain in-memory publish and subscribe.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Events
{
    /// <summary>Names one subscription; hand it back to unsubscribe.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid _id = Guid.NewGuid();

        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _id.GetHashCode();
    }

    /// <summary>An event whose subscribers get each published payload, in the order they subscribed.</summary>
    public abstract class CompositePresentationEvent<TPayload>
    {
        private readonly List<(SubscriptionToken Token, Action<TPayload> Action)> _subscribers = new List<(SubscriptionToken, Action<TPayload>)>();

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive = false)
        {
            var token = new SubscriptionToken();
            lock (_subscribers)
            {
                _subscribers.Add((token, action));
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Token.Equals(token));
            }
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> actions;
            lock (_subscribers)
            {
                actions = _subscribers.Select(s => s.Action).ToList();
            }
            foreach (var action in actions)
            {
                action(payload);
            }
        }
    }
}
