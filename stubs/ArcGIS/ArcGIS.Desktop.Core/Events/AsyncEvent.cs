// Stands in for the host's event aggregator behind the ArcGIS Pro SDK's awaited events: subscribers run one after another and are awaited.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Events;

namespace ArcGIS.Desktop.Core.Events
{
    /// <summary>Subscribers of one event; a publish awaits each in the order they subscribed.</summary>
    internal sealed class AsyncSubscribers<TArgs>
    {
        private readonly List<(SubscriptionToken Token, Func<TArgs, Task> Handler)> _handlers = new List<(SubscriptionToken, Func<TArgs, Task>)>();

        public SubscriptionToken Add(Func<TArgs, Task> handler)
        {
            var token = new SubscriptionToken();
            lock (_handlers)
            {
                _handlers.Add((token, handler ?? throw new ArgumentNullException(nameof(handler))));
            }
            return token;
        }

        public void Remove(SubscriptionToken token)
        {
            lock (_handlers)
            {
                _handlers.RemoveAll(h => h.Token.Equals(token));
            }
        }

        public async Task PublishAsync(TArgs args)
        {
            List<Func<TArgs, Task>> handlers;
            lock (_handlers)
            {
                handlers = _handlers.Select(h => h.Handler).ToList();
            }
            foreach (var handler in handlers)
            {
                await (handler(args) ?? Task.CompletedTask);
            }
        }
    }
}
