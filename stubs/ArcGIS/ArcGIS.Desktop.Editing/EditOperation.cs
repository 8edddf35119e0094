// Stands in for ArcGIS.Desktop.Editing.EditOperation and RowToken of the ArcGIS Pro SDK: queued creates, changes, deletes and callbacks applied to the geodatabases in one transaction, raising the edit and row events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Editing
{
    /// <summary>Stands for a row an operation creates; its object id is known once the operation ran.</summary>
    public sealed class RowToken
    {
        internal RowToken(Table table)
        {
            Table = table;
        }

        internal Table Table { get; }

        public long? ObjectID { get; internal set; }
    }

    public enum EditOperationType
    {
        Long,
        Short,
    }

    public class EditOperation
    {
        /// <summary>What a callback may do with the running operation.</summary>
        public interface IEditContext
        {
            /// <summary>Asks for the dataset to be redrawn (nothing is drawn here).</summary>
            void Invalidate(Dataset dataset);

            void Invalidate(Row row);

            /// <summary>Undoes the operation's edits; Execute then fails.</summary>
            void Abort();

            void Abort(string errorMessage);
        }

        private readonly List<(Table Table, Action<Changes> Apply)> _steps = new List<(Table, Action<Changes>)>();
        private bool _executed;
        private string _abortMessage;

        /// <summary>The edits of each open project since its last save, which the save reports.</summary>
        private static readonly ConditionalWeakTable<Project, Changes> Unsaved = new ConditionalWeakTable<Project, Changes>();

        /// <summary>Whether an operation applies its edits on this thread (its ApplyEdits are no saves of their own).</summary>
        [ThreadStatic]
        private static bool _applying;

        static EditOperation()
        {
            Project.EditsSaved = project =>
            {
                var edits = Unsaved.GetOrCreateValue(project);
                Unsaved.Remove(project);
                return EditCompletedEvent.PublishAsync(new EditCompletedEventArgs(EditCompletedType.Save, null,
                    edits.ToSelection(edits.Creates), edits.ToSelection(edits.Modifies), edits.ToSelection(edits.Deletes)));
            };
            Geodatabase.EditsApplied = OnEditsApplied;
        }

        /// <summary>Rows written by ApplyEdits outside an operation are saved at once: noted with the project's unsaved edits, which are then saved.</summary>
        private static void OnEditsApplied(List<(Table Table, long ObjectId, Table.EditKind Kind)> edits)
        {
            var project = Project.Current;
            if (_applying || project == null || edits.Count == 0)
            {
                return;
            }
            var changes = new Changes();
            foreach (var (table, objectId, kind) in edits)
            {
                changes.Note(kind == Table.EditKind.Create ? changes.Creates : kind == Table.EditKind.Modify ? changes.Modifies : changes.Deletes, table, objectId);
            }
            Unsaved.GetOrCreateValue(project).Add(changes);
            project.NoteEdits();
            project.SaveEditsAsync().GetAwaiter().GetResult();
        }

        public string Name { get; set; }

        /// <summary>Whether the operation goes onto the undo stack (Long) or not; null when not set.</summary>
        public EditOperationType? EditOperationType { get; set; }

        public string ErrorMessage { get; private set; } = string.Empty;

        public bool IsEmpty => _steps.Count == 0;

        public bool IsCanceled { get; private set; }

        public bool IsSucceeded { get; private set; }

        internal Guid Guid { get; } = Guid.NewGuid();

        /// <summary>Queues a new row with the values (by field name, the shape under the shape field's name).</summary>
        public RowToken Create(Table table, Dictionary<string, object> values)
        {
            var token = new RowToken(table ?? throw new ArgumentNullException(nameof(table)));
            _steps.Add((table, changes =>
            {
                using var buffer = table.CreateRowBuffer();
                foreach (var value in values ?? new Dictionary<string, object>())
                {
                    buffer[value.Key] = value.Value;
                }
                var row = table.CreateRow(buffer);
                token.ObjectID = row.GetObjectID();
                Raise(RowCreatedEvent.Publish, row, EditType.Create);
                row.Store();
                changes.Note(changes.Creates, table, row.GetObjectID());
            }));
            return token;
        }

        /// <summary>Queues new values for the row (read again when the operation runs).</summary>
        public void Modify(Row row, Dictionary<string, object> values)
            => Modify(row.GetTable(), row.GetObjectID(), fresh => Set(fresh, values));

        public void Modify(Row row, Dictionary<int, object> values)
            => Modify(row.GetTable(), row.GetObjectID(), fresh =>
            {
                foreach (var value in values)
                {
                    fresh[value.Key] = value.Value;
                }
            });

        public void Modify(Row row, string fieldName, object value)
            => Modify(row.GetTable(), row.GetObjectID(), fresh => fresh[fieldName] = value);

        public void Modify(Table table, long objectId, Dictionary<string, object> values)
            => Modify(table, objectId, fresh => Set(fresh, values));

        /// <summary>Queues the deletion of the row.</summary>
        public bool Delete(Row row) => Delete(row.GetTable(), new[] { row.GetObjectID() });

        public bool Delete(Table table, long objectId) => Delete(table, new[] { objectId });

        public bool Delete(Table table, IEnumerable<long> objectIds)
        {
            var ids = objectIds.ToList();
            _steps.Add((table, changes =>
            {
                foreach (var row in Read(table, ids))
                {
                    Raise(RowDeletedEvent.Publish, row, EditType.Delete);
                    row.Delete();
                    changes.Note(changes.Deletes, table, row.GetObjectID());
                }
            }));
            return true;
        }

        /// <summary>Queues work that edits the datasets itself, run inside the operation's transaction.</summary>
        public void Callback(Action<IEditContext> action, params Dataset[] datasets)
            => Callback(action, (IEnumerable<Dataset>)datasets);

        public void Callback(Action<IEditContext> action, IEnumerable<Dataset> datasets)
        {
            var list = datasets?.ToList() ?? new List<Dataset>();
            _steps.Add((list.OfType<Table>().FirstOrDefault(), changes => action(new Context(this))));
            foreach (var table in list.OfType<Table>().Skip(1))
            {
                _steps.Add((table, changes => { }));
            }
        }

        /// <summary>Drops the queued edits; run inside the operation (a callback), it undoes them.</summary>
        public void Abort() => Abort("The edit operation was aborted.");

        internal void Abort(string message)
        {
            _abortMessage = message;
            IsCanceled = true;
        }

        /// <summary>Applies the queued edits in one transaction per geodatabase; false with ErrorMessage set if anything failed or cancelled.</summary>
        public bool Execute()
        {
            // Any thread may call Execute here. ArcGIS Pro requires Execute to be called on its
            // main CIM thread, inside QueuedTask.Run.
            var completed = Run();
            completed?.GetAwaiter().GetResult();
            return IsSucceeded;
        }

        public async Task<bool> ExecuteAsync()
        {
            var completed = Run();
            if (completed != null)
            {
                await completed;
            }
            return IsSucceeded;
        }

        /// <summary>Runs the steps; returns the publishing of the completed event, or null if the operation failed.</summary>
        private Task Run()
        {
            if (_executed)
            {
                ErrorMessage = "The edit operation was executed already.";
                return null;
            }
            _executed = true;
            if (IsCanceled)
            {
                ErrorMessage = _abortMessage;
                return null;
            }
            if (IsEmpty)
            {
                ErrorMessage = "The edit operation holds no edits.";
                return null;
            }
            var project = Project.Current;
            if (project != null && !project.IsEditingEnabled)
            {
                ErrorMessage = "Editing is not enabled in the project.";
                return null;
            }
            EditStartedEvent.Publish(new EditStartedEventArgs(this));
            var changes = new Changes();
            var geodatabases = _steps.Where(s => s.Table != null).Select(s => s.Table.GetDatastore()).OfType<Geodatabase>()
                .GroupBy(g => g.Handle).Select(g => g.First()).ToList();
            try
            {
                _applying = true;
                InTransactions(geodatabases, 0, () =>
                {
                    foreach (var step in _steps)
                    {
                        step.Apply(changes);
                        if (_abortMessage != null)
                        {
                            throw new Canceled(_abortMessage);
                        }
                    }
                    var completing = new EditCompletingEventArgs(this);
                    EditCompletingEvent.Publish(completing);
                    if (completing.Canceled)
                    {
                        throw new Canceled(completing.CancelMessage);
                    }
                });
            }
            catch (Canceled e)
            {
                IsCanceled = true;
                ErrorMessage = e.Message;
                return null;
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                ErrorMessage = e.Message;
                return null;
            }
            finally
            {
                _applying = false;
            }
            // Here a succeeded operation goes on no undo stack, whatever its EditOperationType
            // says; in ArcGIS Pro an executed operation can be undone and redone.
            IsSucceeded = true;
            if (project != null)
            {
                Unsaved.GetOrCreateValue(project).Add(changes);
                project.NoteEdits();
            }
            return EditCompletedEvent.PublishAsync(new EditCompletedEventArgs(EditCompletedType.Operation, this,
                changes.ToSelection(changes.Creates), changes.ToSelection(changes.Modifies), changes.ToSelection(changes.Deletes)));
        }

        private void Modify(Table table, long objectId, Action<Row> change)
        {
            _steps.Add((table, changes =>
            {
                var row = Read(table, new List<long> { objectId }).FirstOrDefault()
                    ?? throw new InvalidOperationException("The row " + objectId + " of " + table.GetName() + " does not exist.");
                change(row);
                Raise(RowChangedEvent.Publish, row, EditType.Change);
                row.Store();
                changes.Note(changes.Modifies, table, objectId);
            }));
        }

        private static void Set(Row row, Dictionary<string, object> values)
        {
            foreach (var value in values ?? new Dictionary<string, object>())
            {
                row[value.Key] = value.Value;
            }
        }

        private static List<Row> Read(Table table, List<long> ids)
        {
            var rows = new List<Row>();
            if (ids.Count == 0)
            {
                return rows;
            }
            using var cursor = table.Search(new QueryFilter { ObjectIDs = ids }, false);
            while (cursor.MoveNext())
            {
                rows.Add(cursor.Current);
            }
            return rows;
        }

        /// <summary>Publishes a row event; a subscriber that cancels stops the operation.</summary>
        private void Raise(Action<RowChangedEventArgs> publish, Row row, EditType editType)
        {
            var args = new RowChangedEventArgs(row, editType, this);
            publish(args);
            if (args.CancelMessage != null)
            {
                throw new Canceled(args.CancelMessage);
            }
        }

        private static void InTransactions(List<Geodatabase> geodatabases, int index, Action work)
        {
            if (index == geodatabases.Count)
            {
                work();
                return;
            }
            geodatabases[index].ApplyEdits(() => InTransactions(geodatabases, index + 1, work));
        }

        private sealed class Canceled : Exception
        {
            public Canceled(string message) : base(message)
            {
            }
        }

        private sealed class Context : IEditContext
        {
            private readonly EditOperation _operation;

            public Context(EditOperation operation)
            {
                _operation = operation;
            }

            public void Invalidate(Dataset dataset)
            {
            }

            public void Invalidate(Row row)
            {
            }

            public void Abort() => _operation.Abort();

            public void Abort(string errorMessage) => _operation.Abort(errorMessage);
        }

        /// <summary>The object ids the operation made, changed and deleted, by table.</summary>
        private sealed class Changes
        {
            public Dictionary<string, (Table Table, List<long> Ids)> Creates { get; } = new Dictionary<string, (Table, List<long>)>();

            public Dictionary<string, (Table Table, List<long> Ids)> Modifies { get; } = new Dictionary<string, (Table, List<long>)>();

            public Dictionary<string, (Table Table, List<long> Ids)> Deletes { get; } = new Dictionary<string, (Table, List<long>)>();

            public void Note(Dictionary<string, (Table Table, List<long> Ids)> kind, Table table, long objectId)
            {
                string key = RowSubscribers.KeyOf(table);
                if (!kind.TryGetValue(key, out var entry))
                {
                    kind[key] = entry = (table, new List<long>());
                }
                entry.Ids.Add(objectId);
            }

            /// <summary>Adds later edits: a row made and then changed stays made; a row made and then deleted is gone.</summary>
            public void Add(Changes later)
            {
                foreach (var (table, ids) in later.Creates.Values)
                {
                    ids.ForEach(id => Note(Creates, table, id));
                }
                foreach (var (table, ids) in later.Modifies.Values)
                {
                    ids.Where(id => !Holds(Creates, table, id) && !Holds(Modifies, table, id)).ToList().ForEach(id => Note(Modifies, table, id));
                }
                foreach (var (table, ids) in later.Deletes.Values)
                {
                    foreach (var id in ids)
                    {
                        Holds(Modifies, table, id, remove: true);
                        if (!Holds(Creates, table, id, remove: true))
                        {
                            Note(Deletes, table, id);
                        }
                    }
                }
            }

            private static bool Holds(Dictionary<string, (Table Table, List<long> Ids)> kind, Table table, long objectId, bool remove = false)
                => kind.TryGetValue(RowSubscribers.KeyOf(table), out var entry) && (remove ? entry.Ids.Remove(objectId) : entry.Ids.Contains(objectId));

            /// <summary>The ids by the layers and standalone tables of the project's maps that show the tables.</summary>
            public SelectionSet ToSelection(Dictionary<string, (Table Table, List<long> Ids)> kind)
            {
                var result = new Dictionary<MapMember, List<long>>();
                var members = Project.Current?.GetMaps().SelectMany(m => m.GetMap().GetMapMembersAsFlattenedList()) ?? Enumerable.Empty<MapMember>();
                foreach (var member in members)
                {
                    var table = member is BasicFeatureLayer layer ? layer.GetTable() : (member as StandaloneTable)?.GetTable();
                    if (table != null && kind.TryGetValue(RowSubscribers.KeyOf(table), out var entry))
                    {
                        result[member] = entry.Ids.ToList();
                    }
                }
                return SelectionSet.FromDictionary(result);
            }
        }
    }
}
