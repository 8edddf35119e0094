using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for an edit operation factory.
    /// </summary>
    public interface IEditOperationFactory
    {
        /// <summary>
        /// Gets an edit operation.
        /// </summary>
        /// <returns>An edit operation.</returns>
        IEditOperation GetEditOperation();

        /// <summary>
        /// Each Subscribe call should be paired with the matching Unsubscribe using the same
        /// delegate instance, or the handler stays registered.
        /// </summary>
        void SubscribeEditStartedEvent(Action<IEditStartedEventArgs> action);

        void UnsubscribeEditStartedEvent(Action<IEditStartedEventArgs> action);

        /// <summary>
        /// Handlers here can still cancel the edit through the event args.
        /// </summary>
        void SubscribeEditCompletingEvent(Action<IEditCompletingEventArgs> action);

        void UnsubscribeEditCompletingEvent(Action<IEditCompletingEventArgs> action);

        /// <summary>
        /// Raised after the edit has been applied; it reports the created, deleted and modified
        /// object IDs per table.
        /// </summary>
        void SubscribeEditCompletedEvent(Action<IEditCompletedEventArgs> action);

        void UnsubscribeEditCompletedEvent(Action<IEditCompletedEventArgs> action);
    }
}
