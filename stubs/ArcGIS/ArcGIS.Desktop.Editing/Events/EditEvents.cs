// Stands in for ArcGIS.Desktop.Editing.Events of the ArcGIS Pro SDK: the edit and row events that EditOperation and Project raise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Editing.Events
{
    public enum EditCompletedType
    {
        Operation,
        Save,
        Discard,
        Undo,
        Redo,
    }

    public enum EditType
    {
        Create,
        Change,
        Delete,
    }

    public class EditStartedEventArgs : EventArgs
    {
        internal EditStartedEventArgs(EditOperation operation)
        {
            Operation = operation;
        }

        public EditOperation Operation { get; }

        /// <summary>The id of the edit, the same in all events of one operation.</summary>
        public Guid Guid => Operation.Guid;
    }

    public class EditCompletingEventArgs : EventArgs
    {
        internal EditCompletingEventArgs(EditOperation operation)
        {
            Operation = operation;
        }

        public EditOperation Operation { get; }

        public Guid Guid => Operation.Guid;

        internal bool Canceled { get; private set; }

        internal string CancelMessage { get; private set; }

        /// <summary>Undoes the operation's edits; Execute then fails.</summary>
        public void CancelEdit() => CancelEdit("The edit was cancelled.");

        public void CancelEdit(string message)
        {
            Canceled = true;
            CancelMessage = message;
        }
    }

    public class EditCompletedEventArgs : EventArgs
    {
        internal EditCompletedEventArgs(EditCompletedType completedType, EditOperation operation, SelectionSet creates, SelectionSet modifies, SelectionSet deletes)
        {
            CompletedType = completedType;
            Operation = operation;
            Creates = creates;
            Modifies = modifies;
            Deletes = deletes;
        }

        public EditCompletedType CompletedType { get; }

        /// <summary>The operation completed; null for a save.</summary>
        public EditOperation Operation { get; }

        /// <summary>The rows made, by the layers and tables of the maps that show them.</summary>
        public SelectionSet Creates { get; }

        public SelectionSet Modifies { get; }

        public SelectionSet Deletes { get; }

        /// <summary>The map members with edits.</summary>
        public IEnumerable<MapMember> Members => Creates.MapMembers.Concat(Modifies.MapMembers).Concat(Deletes.MapMembers).Distinct().ToList();
    }

    public class RowChangedEventArgs : EventArgs
    {
        internal RowChangedEventArgs(Row row, EditType editType, EditOperation operation)
        {
            Row = row;
            EditType = editType;
            Operation = operation;
        }

        /// <summary>The row as the edit leaves it (for a delete: as it was).</summary>
        public Row Row { get; }

        public EditType EditType { get; }

        public EditOperation Operation { get; }

        public Guid Guid => Operation.Guid;

        internal string CancelMessage { get; private set; }

        /// <summary>Undoes the whole operation; Execute then fails.</summary>
        public void CancelEdit() => CancelEdit("The edit was cancelled.");

        /// <summary>
        /// The showMessage argument is ignored in this stub, so nothing is ever displayed, unlike
        /// ArcGIS Pro, where true shows the error message to the user.
        /// </summary>
        public void CancelEdit(string errorMessage, bool showMessage = true) => CancelMessage = errorMessage ?? string.Empty;
    }

    public static class EditStartedEvent
    {
        private static readonly Channel<EditStartedEventArgs> Subscribers = new Channel<EditStartedEventArgs>();

        public static SubscriptionToken Subscribe(Action<EditStartedEventArgs> action, bool keepSubscriberAlive = false) => Subscribers.Subscribe(action, keepSubscriberAlive);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Unsubscribe(token);

        internal static void Publish(EditStartedEventArgs args) => Subscribers.Publish(args);
    }

    public static class EditCompletingEvent
    {
        private static readonly Channel<EditCompletingEventArgs> Subscribers = new Channel<EditCompletingEventArgs>();

        public static SubscriptionToken Subscribe(Action<EditCompletingEventArgs> action, bool keepSubscriberAlive = false) => Subscribers.Subscribe(action, keepSubscriberAlive);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Unsubscribe(token);

        internal static void Publish(EditCompletingEventArgs args) => Subscribers.Publish(args);
    }

    /// <summary>Raised after an operation's edits were committed, and after edits were saved; its subscribers are awaited.</summary>
    public static class EditCompletedEvent
    {
        private static readonly List<(SubscriptionToken Token, Func<EditCompletedEventArgs, Task> Handler)> Subscribers = new List<(SubscriptionToken, Func<EditCompletedEventArgs, Task>)>();

        /// <summary>Saves are reported from when anyone listens, before the first edit operation.</summary>
        static EditCompletedEvent() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EditOperation).TypeHandle);

        /// <summary>
        /// The keepSubscriberAlive argument is ignored in this stub, and the handler is always held
        /// strongly until Unsubscribe. In ArcGIS Pro, false (the default) keeps only a weak
        /// reference, so a handler whose subscriber is otherwise unreferenced can be collected.
        /// </summary>
        public static SubscriptionToken Subscribe(Func<EditCompletedEventArgs, Task> action, bool keepSubscriberAlive = false)
        {
            var token = new SubscriptionToken();
            lock (Subscribers)
            {
                Subscribers.Add((token, action ?? throw new ArgumentNullException(nameof(action))));
            }
            return token;
        }

        public static void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscribers)
            {
                Subscribers.RemoveAll(s => s.Token.Equals(token));
            }
        }

        internal static async Task PublishAsync(EditCompletedEventArgs args)
        {
            List<Func<EditCompletedEventArgs, Task>> handlers;
            lock (Subscribers)
            {
                handlers = Subscribers.Select(s => s.Handler).ToList();
            }
            foreach (var handler in handlers)
            {
                await (handler(args) ?? Task.CompletedTask);
            }
        }
    }

    /// <summary>Raised for each row an edit operation makes in the table subscribed to.</summary>
    public static class RowCreatedEvent
    {
        private static readonly RowSubscribers Subscribers = new RowSubscribers();

        /// <summary>
        /// The keepSubscriberAlive argument is ignored in this stub, and the action stays
        /// registered until Unsubscribe. In ArcGIS Pro, false holds the subscriber only weakly.
        /// </summary>
        public static SubscriptionToken Subscribe(Action<RowChangedEventArgs> action, Table table, bool keepSubscriberAlive = false) => Subscribers.Add(action, table);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Remove(token);

        internal static void Publish(RowChangedEventArgs args) => Subscribers.Publish(args);
    }

    /// <summary>Raised for each row an edit operation changes in the table subscribed to.</summary>
    public static class RowChangedEvent
    {
        private static readonly RowSubscribers Subscribers = new RowSubscribers();

        /// <summary>
        /// As with RowCreatedEvent, keepSubscriberAlive is ignored here, and the action is always
        /// held strongly, unlike ArcGIS Pro's weak reference for false.
        /// </summary>
        public static SubscriptionToken Subscribe(Action<RowChangedEventArgs> action, Table table, bool keepSubscriberAlive = false) => Subscribers.Add(action, table);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Remove(token);

        internal static void Publish(RowChangedEventArgs args) => Subscribers.Publish(args);
    }

    /// <summary>Raised for each row an edit operation deletes from the table subscribed to, before it goes.</summary>
    public static class RowDeletedEvent
    {
        private static readonly RowSubscribers Subscribers = new RowSubscribers();

        /// <summary>
        /// As with RowCreatedEvent, keepSubscriberAlive is ignored here, and the action is always
        /// held strongly, unlike ArcGIS Pro's weak reference for false.
        /// </summary>
        public static SubscriptionToken Subscribe(Action<RowChangedEventArgs> action, Table table, bool keepSubscriberAlive = false) => Subscribers.Add(action, table);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Remove(token);

        internal static void Publish(RowChangedEventArgs args) => Subscribers.Publish(args);
    }

    internal sealed class Channel<T> : CompositePresentationEvent<T>
    {
    }

    /// <summary>Row event subscribers by the path of their table (a table opened twice is the same table).</summary>
    internal sealed class RowSubscribers
    {
        private readonly List<(SubscriptionToken Token, string Table, Action<RowChangedEventArgs> Action)> _subscribers = new List<(SubscriptionToken, string, Action<RowChangedEventArgs>)>();

        public SubscriptionToken Add(Action<RowChangedEventArgs> action, Table table)
        {
            var token = new SubscriptionToken();
            lock (_subscribers)
            {
                _subscribers.Add((token, KeyOf(table ?? throw new ArgumentNullException(nameof(table))), action ?? throw new ArgumentNullException(nameof(action))));
            }
            return token;
        }

        public void Remove(SubscriptionToken token)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Token.Equals(token));
            }
        }

        public void Publish(RowChangedEventArgs args)
        {
            string key = KeyOf(args.Row.GetTable());
            List<Action<RowChangedEventArgs>> actions;
            lock (_subscribers)
            {
                actions = _subscribers.Where(s => s.Table == key).Select(s => s.Action).ToList();
            }
            foreach (var action in actions)
            {
                action(args);
            }
        }

        internal static string KeyOf(Table table) => Path.GetFullPath(table.GetPath().LocalPath).ToUpperInvariant();
    }
}
