// Stands in for ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent of the ArcGIS Pro SDK: raised when a layer's selection changes.
using System;
using ArcGIS.Core.Events;

namespace ArcGIS.Desktop.Mapping.Events
{
    public class MapSelectionChangedEventArgs : EventArgs
    {
        internal MapSelectionChangedEventArgs(Map map, SelectionSet selection)
        {
            Map = map;
            Selection = selection;
        }

        public Map Map { get; }

        public SelectionSet Selection { get; }
    }

    public static class MapSelectionChangedEvent
    {
        private static readonly Channel Subscribers = new Channel();

        public static SubscriptionToken Subscribe(Action<MapSelectionChangedEventArgs> action, bool keepSubscriberAlive = false)
            => Subscribers.Subscribe(action, keepSubscriberAlive);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Unsubscribe(token);

        internal static void Publish(MapSelectionChangedEventArgs args) => Subscribers.Publish(args);

        private sealed class Channel : CompositePresentationEvent<MapSelectionChangedEventArgs>
        {
        }
    }
}
