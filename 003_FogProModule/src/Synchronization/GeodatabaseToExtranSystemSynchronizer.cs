using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing.Events;
using FogProModule.AssignmentLines;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.ImportExport;
using FogProModule.Project.Mapping;
using FogProModule.ProxyInterfaces;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Synchronization
{
    /// <summary>
    /// Keeps the geodatabase of a project and its ExtranSystem in step.
    /// Geodatabase to model: rows that the user creates, changes or deletes in the map (row events),
    /// and rows that an undo or redo brings back or removes (edit completed event), are read into
    /// the entities.
    /// Model to geodatabase: the entities that an operation between BeforeExtranOperation and
    /// AfterExtranOperation adds, changes or removes are written back in one edit operation, named
    /// after the operation, so it can be undone in the host.
    /// </summary>
    internal class GeodatabaseToExtranSystemSynchronizer : IDisposable
    {
        private readonly IGeodatabase _geodatabase;
        private readonly ExtranSystem _extranSystem;
        private readonly INetTopologyGeometryConverter _converter;
        private readonly OidBusinessEntityMapping _mapping;
        private readonly SpatialReference _spatialReference;
        private readonly IObjectDialogHandler _objectDialogHandler;
        private readonly GeodatabaseTableProvider _tableProvider;
        private readonly ExtranSystemToDatabase _fieldDefinitions;

        /// <summary>Entity type by physical table name, for every entity table of the geodatabase.</summary>
        private readonly Dictionary<string, Type> _typeByTableName = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The entity tables whose row events are listened to, while subscribed.</summary>
        private readonly List<ITable> _subscribedTables = new();

        /// <summary>The entities that are written to the geodatabase as it is now.</summary>
        private HashSet<BusinessEntity> _synchronizedEntities;

        /// <summary>Entities changed since the last write-back.</summary>
        private readonly HashSet<BusinessEntity> _changedEntities = new();

        /// <summary>The factory whose completed edits are listened to, while subscribed.</summary>
        private IEditOperationFactory _subscribedFactory;

        private bool _isApplyingGeodatabaseChanges;
        private bool _isWritingToGeodatabase;
        private bool _isSubscribed;
        private bool _isDisposed;

        public GeodatabaseToExtranSystemSynchronizer(IGeodatabase geodatabase, ExtranSystem extranSystem,
            INetTopologyGeometryConverter converter, OidBusinessEntityMapping mapping,
            SpatialReference spatialReference, IObjectDialogHandler objectDialogHandler)
        {
            _geodatabase = geodatabase;
            _extranSystem = extranSystem;
            _converter = converter;
            _mapping = mapping;
            _spatialReference = spatialReference;
            _objectDialogHandler = objectDialogHandler;
            _tableProvider = new GeodatabaseTableProvider(geodatabase);
            _fieldDefinitions = new ExtranSystemToDatabase(extranSystem, _tableProvider, converter, spatialReference);

            foreach ((string tableName, Type type) in ExtranSystemProvider.GetTableProperties())
            {
                if (typeof(BusinessEntity).IsAssignableFrom(type) && _tableProvider.ContainsTable(tableName))
                {
                    _typeByTableName[tableName.Replace('$', '_')] = type;
                }
            }

            // The model was just read from the geodatabase, so it is in step now.
            _synchronizedEntities = GetWrittenEntities();
            BusinessEntity.PendingChange += OnPendingChange;
            SubscribeEditEvents();
        }

        /// <summary>
        /// Gets regenerated for the entities that an operation touches, in the same edit operation.
        /// </summary>
        public FogProAssignmentLinesGenerator AssignmentLinesGenerator { get; set; }

        /// <summary>
        /// True when the model holds changes that are not in the geodatabase yet: changed, added or
        /// removed entities.
        /// </summary>
        public bool HasUnsynchronizedEdits()
        {
            lock (_changedEntities)
            {
                if (_changedEntities.Any(IsWritten))
                {
                    return true;
                }
            }

            return !_synchronizedEntities.SetEquals(GetWrittenEntities());
        }

        /// <summary>
        /// Called before an operation changes the model. Changes made earlier outside such a bracket
        /// are reported by an exception; the next AfterExtranOperation writes them back as well.
        /// </summary>
        public void BeforeExtranOperation()
        {
            if (HasUnsynchronizedEdits())
            {
                throw new InvalidOperationException(
                    "The object model holds changes that were made outside of an operation and are not yet in the geodatabase.");
            }
        }

        /// <summary>
        /// Writes the entities added, changed and removed since the last write-back to the
        /// geodatabase in one edit operation with the given name. Nothing to write executes no
        /// operation.
        /// </summary>
        public async Task AfterExtranOperation(string operationName, IFogProProgressor progressor)
        {
            HashSet<BusinessEntity> current = GetWrittenEntities();
            List<BusinessEntity> created = current.Where(e => !_synchronizedEntities.Contains(e)).ToList();
            List<BusinessEntity> deleted = _synchronizedEntities.Where(e => !current.Contains(e)).ToList();
            List<BusinessEntity> modified;
            lock (_changedEntities)
            {
                modified = _changedEntities.Where(e => current.Contains(e) && _synchronizedEntities.Contains(e)).ToList();
            }

            progressor.PrepareOwnTask(created.Count + deleted.Count + modified.Count);
            if (!created.Any() && !deleted.Any() && !modified.Any())
            {
                ClearChanges(current);
                return;
            }

            // As before a full write: derived values are brought up to date before the rows are
            // built.
            foreach (BusinessEntity entity in created.Concat(modified))
            {
                ExtranSystemToDatabase.UpdateSpecialItemsBefore(entity);
                if (entity is PumpeDO { TabelleRunterId: -1 } pumpe)
                {
                    pumpe.TabelleRunterId = _extranSystem.GetNextId();
                }
            }

            IEditOperation editOperation = ProxyFactoryHolder.Current.Factory.GetEditOperation();
            editOperation.Name = operationName;
            var tableOperator = new EditOperationOperator(editOperation);
            var tables = new List<ITable>();
            var deletedRows = new List<(string tableName, long oid)>();
            try
            {
                foreach (var group in deleted.GroupBy(e => e.ResultTableFogPro))
                {
                    ITable table = OpenTable(group.Key, tables);
                    if (table != null)
                    {
                        string tableName = table.GetName();
                        deletedRows.AddRange(DeleteRowsById(table, group.Select(e => e.Id), tableOperator).Select(oid => (tableName, oid)));
                    }
                    progressor.Step(group.Count());
                }

                foreach (var group in modified.GroupBy(e => e.ResultTableFogPro))
                {
                    ITable table = OpenTable(group.Key, tables);
                    if (table != null)
                    {
                        ModifyRows(table, group.ToList(), tableOperator);
                    }
                    progressor.Step(group.Count());
                }

                foreach (var group in created.GroupBy(e => e.ResultTableFogPro))
                {
                    ITable table = OpenTable(group.Key, tables);
                    if (table != null)
                    {
                        CreateRows(table, group.ToList(), tableOperator);
                    }
                    progressor.Step(group.Count());
                }

                WriteSpecialItems(created.Concat(modified).ToList(), deleted, tableOperator, tables);

                if (AssignmentLinesGenerator != null)
                {
                    var ids = created.Concat(modified).Concat(deleted).Select(e => e.Id).ToHashSet();
                    AssignmentLinesGenerator.GenerateForIds(ids, tableOperator);
                }

                // The rows this operation writes raise row events; they must not flow back into
                // the model.
                _isWritingToGeodatabase = true;
                bool success;
                try
                {
                    success = await editOperation.ExecuteAsync();
                }
                finally
                {
                    _isWritingToGeodatabase = false;
                }

                if (!success)
                {
                    throw new InvalidOperationException($"{operationName}: {editOperation.ErrorMessage}");
                }

                // The new rows have their object ids only now.
                _mapping.UpdateFromTemporaryDictionary();
                foreach ((string tableName, long oid) in deletedRows)
                {
                    _mapping.Remove(tableName, oid);
                }
                ClearChanges(current);
            }
            finally
            {
                foreach (ITable table in tables)
                {
                    table.Dispose();
                }
            }
        }

        /// <summary>
        /// Listens to the row events of the entity tables and to the completed edits (undo, redo).
        /// Calling it twice subscribes once.
        /// </summary>
        public void SubscribeEditEvents()
        {
            if (_isSubscribed || _isDisposed)
            {
                return;
            }

            foreach (string tableName in _typeByTableName.Keys)
            {
                ITable table = _geodatabase.OpenDataset(tableName);
                table.SubscribeRowCreatedEvent(OnRowCreated);
                table.SubscribeRowChangedEvent(OnRowChanged);
                table.SubscribeRowDeletedEvent(OnRowDeleted);
                _subscribedTables.Add(table);
            }

            _subscribedFactory = ProxyFactoryHolder.Current.Factory;
            _subscribedFactory?.SubscribeEditCompletedEvent(OnEditCompleted);
            _isSubscribed = true;
        }

        /// <summary>
        /// Stops listening, e.g. while the project writes to the geodatabase itself.
        /// </summary>
        public void UnsubscribeEditEvents()
        {
            if (!_isSubscribed)
            {
                return;
            }

            foreach (ITable table in _subscribedTables)
            {
                table.UnsubscribeRowCreatedEvent(OnRowCreated);
                table.UnsubscribeRowChangedEvent(OnRowChanged);
                table.UnsubscribeRowDeletedEvent(OnRowDeleted);
                table.Dispose();
            }
            _subscribedTables.Clear();

            _subscribedFactory?.UnsubscribeEditCompletedEvent(OnEditCompleted);
            _subscribedFactory = null;
            _isSubscribed = false;
        }

        /// <summary>
        /// A row written to the geodatabase directly (insert cursor, no edit events) for an entity
        /// of the model: the row is mapped to that entity.
        /// </summary>
        public void RegisterNewRow(IRow row)
        {
            string tableName = row.GetTable().GetName();
            BusinessEntity entity = _extranSystem.GetById(Convert.ToInt32(row["Id"]));
            if (entity != null)
            {
                _mapping.Add(tableName, row.GetObjectID(), entity);
            }
        }

        /// <summary>
        /// A row about to be deleted directly (no edit events): its mapping is dropped.
        /// </summary>
        public void RegisterDeletedRow(IRow row)
        {
            _mapping.Remove(row.GetTable().GetName(), row.GetObjectID());
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            BusinessEntity.PendingChange -= OnPendingChange;
            UnsubscribeEditEvents();
            _isDisposed = true;
        }

        #region model to geodatabase

        private void OnPendingChange(BusinessEntity entity, string propertyName)
        {
            if (_isApplyingGeodatabaseChanges || !ReferenceEquals(entity.EvdaniaSystem, _extranSystem))
            {
                return;
            }

            lock (_changedEntities)
            {
                _changedEntities.Add(entity);
            }
        }

        private HashSet<BusinessEntity> GetWrittenEntities()
        {
            return _extranSystem.GetList<BusinessEntity>(IsWritten).ToHashSet();
        }

        /// <summary>
        /// Entities whose class has a table in the geodatabase are written there.
        /// </summary>
        private bool IsWritten(BusinessEntity entity)
        {
            return entity.ModelOutputFogPro && _tableProvider.ContainsTable(entity.ResultTableFogPro);
        }

        private void ClearChanges(HashSet<BusinessEntity> current)
        {
            _synchronizedEntities = current;
            lock (_changedEntities)
            {
                _changedEntities.Clear();
            }
        }

        /// <summary>
        /// The data of the entities outside their own rows, as a full write stores it: value
        /// tables, longitudinal section paths and the extension records. The rows of the written
        /// and removed entities are replaced.
        /// </summary>
        private void WriteSpecialItems(List<BusinessEntity> written, List<BusinessEntity> deleted,
            ITableOperator tableOperator, List<ITable> openedTables)
        {
            var valueTables = new Dictionary<int, FullyObservableCollection<EvdaniaKeyValuePair<double, double>>>();
            var tableIds = deleted.Select(e => e.Id).ToHashSet();
            foreach (BusinessEntity entity in written.Concat(deleted))
            {
                if (entity is PumpeDO pumpe && pumpe.TabelleRunterId > 0)
                {
                    tableIds.Add(pumpe.TabelleRunterId);
                }
            }

            foreach (BusinessEntity entity in written)
            {
                if (entity is ITabelle tabelleEntity)
                {
                    valueTables[entity.Id] = tabelleEntity.Tabelle;
                    if (entity is PumpeDO pumpe)
                    {
                        valueTables[pumpe.TabelleRunterId] = pumpe.TabelleRunter;
                    }
                }
                else if (entity is ZeitmusterDO zeitmuster)
                {
                    valueTables[entity.Id] = zeitmuster.ErzeugeTabelle();
                }
            }
            tableIds.UnionWith(valueTables.Keys);

            ITable tabelleninhalte = OpenTable("Tabelleninhalte", openedTables);
            if (tabelleninhalte != null && tableIds.Any())
            {
                DeleteRowsById(tabelleninhalte, tableIds, tableOperator);
                tableOperator.PreparteCreate(tabelleninhalte);
                foreach (var (id, tabelle) in valueTables.Where(t => t.Value != null))
                {
                    int order = 0;
                    foreach (var entry in tabelle)
                    {
                        tableOperator.Create(tabelleninhalte, new Dictionary<string, object>
                        {
                            ["Id"] = id,
                            ["KeyWert"] = entry.Key,
                            ["Wert"] = entry.Value,
                            ["Reihenfolge"] = ++order,
                            ["Kommentar"] = (entry as EvdaniaTableEntry<double, double>)?.Comment
                        });
                    }
                }
                tableOperator.FinalizeCreate();
            }

            var ids = written.Concat(deleted).Select(e => e.Id).ToHashSet();
            ReplaceRows("GipsLaengsschnittTeil", ids, openedTables, tableOperator, table =>
            {
                foreach (GipsLaengsschnittDO laengsschnitt in written.OfType<GipsLaengsschnittDO>())
                {
                    ExtranSystemToDatabase.UpdateGeodatabaseRowsForGipsLaengsschnittTeil(tableOperator, table, laengsschnitt);
                }
            });
            ReplaceRows("SchachtLangzeit", ids, openedTables, tableOperator, table =>
                ExtranSystemToDatabase.UpdateGeodatabaseRowsForSchachtLangzeitExtensions(tableOperator, table,
                    written.Where(e => e.Extensions.Any(x => x is SchachtLangzeitExt)).OfType<ISchachtLangzeitExt>().ToHashSet(), _extranSystem));
            ReplaceRows("HaltungLangzeit", ids, openedTables, tableOperator, table =>
                ExtranSystemToDatabase.UpdateGeodatabaseRowsForHaltungLangzeitExtensions(tableOperator, table,
                    written.Where(e => e.Extensions.Any(x => x is HaltungLangzeitExt)).OfType<IHaltungLangzeitExt>().ToHashSet()));
            ReplaceRows("HaltungVerlust", ids, openedTables, tableOperator, table =>
                ExtranSystemToDatabase.UpdateGeodatabaseRowsForHaltungVerlustExtensions(tableOperator, table,
                    written.Where(e => e.Extensions.Any(x => x is HaltungVerlustExt)).OfType<IHaltungVerlustExt>().ToHashSet()));
        }

        private void ReplaceRows(string tableName, HashSet<int> ids, List<ITable> openedTables,
            ITableOperator tableOperator, Action<ITable> writeRows)
        {
            ITable table = OpenTable(tableName, openedTables);
            if (table == null || !ids.Any())
            {
                return;
            }

            DeleteRowsById(table, ids, tableOperator);
            writeRows(table);
        }

        /// <summary>
        /// Queues the deletion of the rows with the given ids and returns their object ids.
        /// </summary>
        private static List<long> DeleteRowsById(ITable table, IEnumerable<int> ids, ITableOperator tableOperator)
        {
            var filter = new QueryFilter { WhereClause = QueryHelper.CreateIdInListQuery(ids) };
            var oids = new List<long>();
            using (IRowCursor cursor = table.Search(filter, false))
            {
                while (cursor.MoveNext())
                {
                    oids.Add(cursor.Current.GetObjectID());
                }
            }

            if (oids.Any())
            {
                tableOperator.Delete(table, oids);
            }

            return oids;
        }

        private ITable OpenTable(string tableName, List<ITable> openedTables)
        {
            if (!_tableProvider.ContainsTable(tableName))
            {
                return null;
            }

            ITable table = _tableProvider.GetTable(tableName);
            openedTables.Add(table);
            return table;
        }

        private static IEnumerable<IRow> SearchById(ITable table, IEnumerable<BusinessEntity> entities, bool recycling)
        {
            var filter = new QueryFilter { WhereClause = QueryHelper.CreateIdInListQuery(entities.Select(e => e.Id)) };
            using IRowCursor cursor = table.Search(filter, recycling);
            while (cursor.MoveNext())
            {
                yield return cursor.Current;
            }
        }

        private void ModifyRows(ITable table, List<BusinessEntity> entities, ITableOperator tableOperator)
        {
            var entityById = entities.ToDictionary(e => e.Id);
            foreach (IRow row in SearchById(table, entities, tableOperator.UseRecyclingDuringUpdate))
            {
                if (entityById.TryGetValue(Convert.ToInt32(row["Id"]), out BusinessEntity entity))
                {
                    tableOperator.Modify(row, GetValues(table, entity));
                }
            }
        }

        private void CreateRows(ITable table, List<BusinessEntity> entities, ITableOperator tableOperator)
        {
            string tableName = table.GetName();
            tableOperator.PreparteCreate(table);
            foreach (BusinessEntity entity in entities)
            {
                IObjectID objectId = tableOperator.Create(table, GetValues(table, entity));
                // Resolved to the object id once the operation has run.
                _mapping.Add(tableName, objectId, entity);
            }
            tableOperator.FinalizeCreate();
        }

        /// <summary>
        /// The field values of the entity's row, as the import writes them: ordinary fields in their
        /// database form, references as the id of the referenced entity (-1 for none), the shape,
        /// and the time of the change.
        /// </summary>
        private Dictionary<string, object> GetValues(ITable table, BusinessEntity entity)
        {
            TableFieldDefinition definition = _fieldDefinitions.GetTableFieldDefinition(table, entity.GetType());
            var values = new Dictionary<string, object>
            {
                ["Id"] = entity.Id
            };

            foreach (FieldDefinition field in definition.OrdinaryFields)
            {
                values[field.PropertyName] = _fieldDefinitions.GetDbCompatibleValue(entity.GetPropertyValue(field.PropertyName));
            }

            foreach (FieldDefinition field in definition.ReferenceFields)
            {
                values[field.PropertyName] = (entity.GetPropertyValue(field.PropertyName) as BusinessEntity)?.Id ?? -1;
            }

            if (definition.ShapeFieldName != null)
            {
                var geometry = entity is FlaecheDO { Polygonflaeche: false } ? null : (entity as IGeometrieObjekt)?.GetGeometry();
                values[definition.ShapeFieldName] = geometry == null
                    ? null
                    : _converter.GetEsriGeometryFromNetTopoGeometry(geometry, definition.GeometryType, _spatialReference);
            }

            using ITableDefinition tableDefinition = table.GetDefinition();
            if (tableDefinition.ContainsField("LastModified"))
            {
                values["LastModified"] = DateTime.Now;
            }

            return values;
        }

        #endregion

        #region geodatabase to model

        private void OnRowCreated(IRowChangedEventArgs args)
        {
            if (_isWritingToGeodatabase)
            {
                return;
            }

            ApplyFromGeodatabase(() => CreateEntity(args.Row));
        }

        private void OnRowChanged(IRowChangedEventArgs args)
        {
            if (_isWritingToGeodatabase)
            {
                return;
            }

            ApplyFromGeodatabase(() => UpdateEntity(args.Row));
        }

        private void OnRowDeleted(IRowChangedEventArgs args)
        {
            if (_isWritingToGeodatabase)
            {
                return;
            }

            ApplyFromGeodatabase(() => DeleteEntity(args.Row.GetTable().GetName(), args.Row.GetObjectID(), args.Row));
        }

        /// <summary>
        /// Undo and redo change rows without row events: the rows they created or changed are read
        /// again, and the entities of the rows they removed are removed.
        /// </summary>
        private void OnEditCompleted(IEditCompletedEventArgs args)
        {
            if (_isWritingToGeodatabase ||
                (args.CompletedType != EditCompletedType.Undo && args.CompletedType != EditCompletedType.Redo))
            {
                return;
            }

            ApplyFromGeodatabase(() =>
            {
                foreach (var (table, oids) in args.Deletes)
                {
                    string tableName = table.GetName();
                    if (_typeByTableName.ContainsKey(tableName))
                    {
                        foreach (long oid in oids)
                        {
                            DeleteEntity(tableName, oid, null);
                        }
                    }
                }

                foreach (var (table, oids) in args.Creates.Concat(args.Modifies))
                {
                    if (!_typeByTableName.ContainsKey(table.GetName()) || !oids.Any())
                    {
                        continue;
                    }

                    var filter = new QueryFilter { WhereClause = QueryHelper.CreateOidInListQuery(table, oids) };
                    using IRowCursor cursor = table.Search(filter, false);
                    while (cursor.MoveNext())
                    {
                        UpdateEntity(cursor.Current);
                    }
                }
            });
        }

        /// <summary>
        /// Changes that come from the geodatabase are in step already, so they are not recorded as
        /// changes of the model.
        /// </summary>
        private void ApplyFromGeodatabase(Action action)
        {
            _isApplyingGeodatabaseChanges = true;
            try
            {
                action();
                _synchronizedEntities = GetWrittenEntities();
            }
            finally
            {
                _isApplyingGeodatabaseChanges = false;
            }
        }

        /// <summary>
        /// The entity of a row: by the mapping, else by the row's Id.
        /// </summary>
        private BusinessEntity FindEntity(string tableName, long oid, IRow row)
        {
            if (_mapping.TryGetEntity(tableName, oid, out BusinessEntity entity))
            {
                return entity;
            }

            object id = row?["Id"];
            return id == null ? null : _extranSystem.GetById(Convert.ToInt32(id));
        }

        /// <summary>
        /// A row drawn in the map becomes a new entity; a row without Id gets the next free one.
        /// </summary>
        private void CreateEntity(IRow row)
        {
            string tableName = row.GetTable().GetName();
            if (!_typeByTableName.TryGetValue(tableName, out Type type))
            {
                return;
            }

            object id = row["Id"];
            if (id != null && _extranSystem.GetById(Convert.ToInt32(id)) != null)
            {
                // The entity is there (e.g. the row of a redo): only its values are read.
                UpdateEntity(row);
                return;
            }

            if (Activator.CreateInstance(type) is not BusinessEntity entity)
            {
                return;
            }

            entity.EvdaniaSystem = _extranSystem;
            ReadRow(row, entity, type);
            if (entity.Id <= 0)
            {
                entity.Id = _extranSystem.GetNextId();
                row["Id"] = entity.Id;
            }

            _extranSystem.Add(entity);
            _mapping.Add(tableName, row.GetObjectID(), entity);
        }

        private void UpdateEntity(IRow row)
        {
            string tableName = row.GetTable().GetName();
            if (!_typeByTableName.TryGetValue(tableName, out Type type))
            {
                return;
            }

            BusinessEntity entity = FindEntity(tableName, row.GetObjectID(), row);
            if (entity == null)
            {
                CreateEntity(row);
                return;
            }

            ReadRow(row, entity, type);
            _mapping.Add(tableName, row.GetObjectID(), entity);
            // WPF dialogs follow the changed values, the WinForms dialogs would show old ones.
            _objectDialogHandler?.CloseWinFormsDialogsOnly();
        }

        private void DeleteEntity(string tableName, long oid, IRow row)
        {
            if (!_typeByTableName.ContainsKey(tableName))
            {
                return;
            }

            BusinessEntity entity = FindEntity(tableName, oid, row);
            if (entity != null)
            {
                // No dialog may keep showing an object that is gone.
                _objectDialogHandler?.CloseAllObjectDialogs();
                _extranSystem.Delete(entity);
            }

            _mapping.Remove(tableName, oid);
        }

        /// <summary>
        /// Reads the fields the import reads (see ExtranSystemProvider) and the shape.
        /// </summary>
        private void ReadRow(IRow row, BusinessEntity entity, Type type)
        {
            object id = row["Id"];
            if (id != null)
            {
                entity.Id = Convert.ToInt32(id);
            }

            foreach ((PropertyInfo property, int index) in ExtranSystemProvider.GetColumns(type, row.GetTable()))
            {
                BusinessEntityValueAccess.SetValue(entity, property, row[index]);
            }

            if (row is IFeature feature)
            {
                SetGeometry(entity, feature.GetShape());
            }
        }

        private void SetGeometry(BusinessEntity entity, Geometry shape)
        {
            switch (entity)
            {
                case IPunctualGeometry point when shape is MapPoint mapPoint:
                    point.Geometry = _converter.GetNetTopoPointFromEsriPoint(mapPoint);
                    break;
                case ILineGeometry line when shape is Polyline polyline:
                    line.Geometry = _converter.GetNetTopoLineStringFromEsriPolyline(polyline);
                    break;
                case IMultiPolygonGeometry area when shape is Polygon polygon:
                    area.Geometry = _converter.GetNetTopoMultiPolygonFromEsriPolygon(polygon);
                    break;
            }
        }

        #endregion
    }
}
