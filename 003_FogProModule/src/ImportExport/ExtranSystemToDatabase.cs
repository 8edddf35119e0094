/*
 * Writes the business entities of an ExtranSystem into geodatabase tables and hands the new and
 * deleted rows to an optional synchronizer. WriteToDatabase selects the entities flagged for
 * FogPro output, groups them by result table, and bulk-inserts each group through one insert
 * cursor per table. Field layouts come from reflection over DBModel properties, matched against
 * the table's editable fields. After the main rows, a second pass writes side data such as value
 * tables, longitudinal-section paths and weir heights. A final pass writes the Langzeit and
 * Verlust extension records into their own tables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Project.Mapping;
using FogProModule.ProxyInterfaces;
using FogProModule.Synchronization;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database;
using Evdania.Gis.Interfaces;
using NetTopologySuite.Geometries;

namespace FogProModule.ImportExport
{
    class ExtranSystemToDatabase
    {
        /// <summary>
        /// Threshold for date values: any DateTime before year 100, including DateTime.MinValue, is
        /// written as null rather than stored.
        /// </summary>
        private static readonly DateTime MIN_DATETIME = new DateTime(100, 1, 1);

        /// <summary>
        /// Open handle to the "tabelleninhalte" table. It is set only while WriteToDatabase runs,
        /// because the value-table exports read it during the special-items pass. It is null before
        /// and after that call.
        /// </summary>
        private ITable _tabelleninhalte;
        private readonly ITableProvider _tableProvider;
        private readonly INetTopologyGeometryConverter _geometryConverter;
        private const string SchachtLangzeitTableName = "SchachtLangzeit";
        private const string HaltungLangzeitTableName = "HaltungLangzeit";
        private const string HaltungVerlustTableName = "HaltungVerlust";
        private const string GipsLaengsschnittTeilTableName = "GipsLaengsschnittTeil";

        protected readonly ExtranSystem _extranSystem;
        protected readonly SpatialReference _spatialReference;

        /// <summary>
        /// Optional. When set, each inserted row is recorded with its table name, new object ID and
        /// source entity.
        /// </summary>
        public OidBusinessEntityMapping OidBusinessEntityMapping { get; set; }

        /// <summary>
        /// Optional. When null, new and deleted rows are not reported anywhere.
        /// </summary>
        public GeodatabaseToExtranSystemSynchronizer Synchronizer { get; set; }

        public ExtranSystemToDatabase(ExtranSystem extranSystem, ITableProvider tableProvider, 
            INetTopologyGeometryConverter converter, SpatialReference spatialReference)
        {
            _extranSystem = extranSystem;
            _tableProvider = tableProvider;
            _geometryConverter = converter;
            _spatialReference = spatialReference;
        }

        /// <summary>
        /// Returns null for tables that are not feature classes, which GetTableFieldDefinition
        /// turns into a shape index of -1. WriteShape then skips the geometry. Subclasses can
        /// override this to supply the shape field another way.
        /// </summary>
        protected virtual string GetShapeField(ITableDefinition tableDefinition)
        {
            if (tableDefinition is IFeatureClassDefinition featureClassDefinition)
            {
                return featureClassDefinition.GetShapeField();
            }

            return null;
        }

        /// <summary>
        /// Returns GeometryType.Unknown for non-feature tables. The value is passed unchanged to
        /// the geometry converter.
        /// </summary>
        protected virtual GeometryType GetShapeType(ITableDefinition tableDefinition)
        {
            if (tableDefinition is IFeatureClassDefinition featureClassDefinition)
            {
                return featureClassDefinition.GetShapeType();
            }

            return GeometryType.Unknown;
        }

        /// <summary>
        /// Order matters here: pre-export updates run first, then the main rows, then special items
        /// while _tabelleninhalte is open, then the extension tables. When ids is given, only
        /// entities with both a matching Id and ModelOutputFogPro are written.
        /// </summary>
        public void WriteToDatabase(IFogProProgressor progressor, HashSet<int> ids = null, bool updateSpecialItems = false)
        {
            var list = ids != null 
                ? _extranSystem.GetList<BusinessEntity>(b => ids.Contains(b.Id) && b.ModelOutputFogPro)
                : _extranSystem.GetList<BusinessEntity>(b => b.ModelOutputFogPro);
            // The progressor is sized for every selected entity. Entities whose result table is
            // missing are never stepped.
            progressor.PrepareOwnTask(list.Count);

            // Pre-export updates run on all selected entities before any row is built, so the
            // values they change are the ones that get written.
            if (updateSpecialItems)
            {
                foreach (var entity in list)
                {
                    UpdateSpecialItemsBefore(entity);
                }
            }
            // One insert cursor and one field layout are used per distinct ResultTableFogPro
            // value.
            var entities = list.GroupBy(b => b.ResultTableFogPro);
            _tabelleninhalte = _tableProvider.GetTable("tabelleninhalte");
            try
            {
                foreach (var group in entities)
                {
                    var tableName = @group.Key;
                    // Groups whose table name the provider does not know are skipped without
                    // error.
                    if (_tableProvider.ContainsTable(tableName))
                    {
                        var items = @group.ToList();
                        if (items.Any())
                        {
                            using (var table = _tableProvider.GetTable(tableName))
                            {
                                // Rows are registered with the synchronizer only after the insert
                                // cursor has been disposed, so the search can find them.
                                var oids = ImportTable(table, items, progressor);
                                RegisterNewRows(table, oids);
                            }
                        }
                    }
                }

                // Runs after all main tables are written. For each entity it needs
                // _tabelleninhalte to be open.
                foreach (var entity in list)
                {
                    WriteSpecialItems(entity);
                }
            }
            finally
            {
                // The finally block disposes the value table even when an import throws, for
                // example on a text value that is too long.
                _tabelleninhalte?.Dispose();
            }

            _tabelleninhalte = null;

            // Runs outside the try block, so it is skipped if the main import throws.
            WriteExtensionObjectToDatabase(list);
        }

        private void WriteExtensionObjectToDatabase(List<BusinessEntity> entities)
        {
            // Extension rows go through an ITableOperator rather than a raw cursor, using the
            // PreparteCreate, Create and FinalizeCreate sequence.
            ITableOperator tableOperator = new DirectTableOperatorWithInsertCursor(null);
            UpdateGeodatabaseRowsForExtensions(tableOperator, entities);
        }

        /// <summary>
        /// An entity counts for an extension table only if it implements the extension interface
        /// and its Extensions list holds the matching extension object. HashSets keep each entity
        /// at most once per table. A table is opened only when at least one entity needs it.
        /// </summary>
        private void UpdateGeodatabaseRowsForExtensions(ITableOperator tableOperator, IEnumerable<BusinessEntity> entities)
        {
            var entitiesSchachtLangzeitExt = new HashSet<ISchachtLangzeitExt>();
            var entitiesHaltungLangzeitExt = new HashSet<IHaltungLangzeitExt>();
            var entitiesHaltungVerlustExt = new HashSet<IHaltungVerlustExt>();

            foreach (var resultEntity in entities)
            {
                if (resultEntity is ISchachtLangzeitExt resultSchachtLangzeitExt)
                {
                    if (resultEntity.Extensions.Any(e => e is SchachtLangzeitExt))
                    {
                        entitiesSchachtLangzeitExt.Add(resultSchachtLangzeitExt);
                    }
                }

                if (resultEntity is IHaltungLangzeitExt resultHaltungLangzeitExt)
                {
                    if (resultEntity.Extensions.Any(e => e is HaltungLangzeitExt))
                    {
                        entitiesHaltungLangzeitExt.Add(resultHaltungLangzeitExt);
                    }
                }

                if (resultEntity is IHaltungVerlustExt resultHaltungVerlustExt)
                {
                    if (resultEntity.Extensions.Any(e => e is HaltungVerlustExt))
                    {
                        entitiesHaltungVerlustExt.Add(resultHaltungVerlustExt);
                    }
                }
            }

            if (entitiesSchachtLangzeitExt.Any())
            {
                using (var tableSchachtLangzeit = _tableProvider.GetTable(SchachtLangzeitTableName))
                {
                    UpdateGeodatabaseRowsForSchachtLangzeitExtensions(tableOperator, tableSchachtLangzeit, entitiesSchachtLangzeitExt, _extranSystem);
                }
            }

            if (entitiesHaltungLangzeitExt.Any())
            {
                using (var tableHaltungLangzeit = _tableProvider.GetTable(HaltungLangzeitTableName))
                {
                    UpdateGeodatabaseRowsForHaltungLangzeitExtensions(tableOperator, tableHaltungLangzeit, entitiesHaltungLangzeitExt);
                }
            }

            if (entitiesHaltungVerlustExt.Any())
            {
                using (var tableHaltungVerlust = _tableProvider.GetTable(HaltungVerlustTableName))
                {
                    UpdateGeodatabaseRowsForHaltungVerlustExtensions(tableOperator, tableHaltungVerlust, entitiesHaltungVerlustExt);
                }
            }
        }

        /// <summary>
        /// The field layout is taken from the first entity's type, so every entity in the list is
        /// expected to share that layout. One row buffer is reused for all entities: shape,
        /// reference fields and ordinary fields are all overwritten for each entity before Insert.
        /// Returns the new object IDs in insert order.
        /// </summary>
        private List<long> ImportTable(ITable table, List<BusinessEntity> entities, IFogProProgressor progressor)
        {
            var oids = new List<long>();
            // First() throws on an empty list. WriteToDatabase calls this method only for
            // non-empty groups.
            var tableFieldDefinition = GetTableFieldDefinition(table, entities.First().GetType());
            using (var rowsToInsert = table.CreateInsertCursor())
            {
                using (var rowBuffer = table.CreateRowBuffer())
                {
                    foreach (var entity in entities)
                    {
                        progressor.Step();
                        WriteShape(entity, rowBuffer, tableFieldDefinition.ShapeIndex, tableFieldDefinition.GeometryType);
                        WriteReferenceFields(entity, rowBuffer, tableFieldDefinition);
                        WriteFields(entity, rowBuffer, tableFieldDefinition);
                        long objectID = rowsToInsert.Insert(rowBuffer);
                        oids.Add(objectID);
                        OidBusinessEntityMapping?.Add(table.GetName(), objectID, entity);
                    }

                    return oids;
                }
            }
        }

        /// <summary>
        /// A property becomes a column only if it carries DBModelAttribute, is not the shape field,
        /// and appears among the table's editable fields. Names ending in "Ref" become reference
        /// fields. All others except "LastModified" become ordinary fields, and string columns also
        /// record their maximum length. Example: a property Name mapped to a 30-character text
        /// column gives FieldDefinition("Name", index, 30); a property SchachtObenRef becomes a
        /// reference field.
        /// </summary>
        public TableFieldDefinition GetTableFieldDefinition(ITable table, Type entityType)
        {
            TableFieldDefinition tableFieldDefinition = new TableFieldDefinition();
            using (var tableDefinition = table.GetDefinition())
            {
                tableFieldDefinition.TableName = table.GetName();
                var editableFields = tableDefinition.GetEditableFieldNames();
                string shapeField = GetShapeField(tableDefinition);
                tableFieldDefinition.ShapeIndex = shapeField == null ? -1 : tableDefinition.FindField(shapeField);
                tableFieldDefinition.ShapeFieldName = shapeField;
                tableFieldDefinition.GeometryType = GetShapeType(tableDefinition);
                var dbModelFieldNames = entityType.GetProperties()
                    .Where(p => p.GetCustomAttributes(typeof(DBModelAttribute), false).Any()
                                                   && p.Name != shapeField && editableFields.Contains(p.Name))
                    .Select(p => p.Name).ToList();

                // LastModified is left out because WriteFields always sets it to the current time.
                var nonReferenceFields = dbModelFieldNames.Where(f => !f.EndsWith("Ref") && f != "LastModified").ToList();
                tableFieldDefinition.OrdinaryFields = new List<FieldDefinition>();
                tableFieldDefinition.ReferenceFields = dbModelFieldNames.Where(f => f.EndsWith("Ref")).Select(f => new FieldDefinition(f, tableDefinition.FindField(f))).ToList();
                var fields = tableDefinition.GetFields();
                foreach (var fieldName in nonReferenceFields)
                {
                    var index = tableDefinition.FindField(fieldName);
                    // Indexes the field list by FindField's result, so each selected property name
                    // must exist in the table. The filter on editable field names makes sure of
                    // this.
                    var field = fields[index];
                    int? textLength = null;
                    if (field.FieldType == FieldType.String)
                    {
                        textLength = field.Length;
                    }

                    tableFieldDefinition.OrdinaryFields.Add(new FieldDefinition(fieldName, index, textLength));
                }

                return tableFieldDefinition;
            }
        }

        /// <summary>
        /// A negative shapeIndex means the table has no shape field. A FlaecheDO not marked as a
        /// polygon area, and any entity without geometry, gets a null shape.
        /// </summary>
        private void WriteShape(BusinessEntity entity, IRowValueAccess rowBuffer, int shapeIndex, GeometryType geometryType)
        {
            if (shapeIndex < 0)
            {
                return;
            }
            if (entity is FlaecheDO flaecheDO && !flaecheDO.Polygonflaeche)
            {
                rowBuffer[shapeIndex] = null;
            }
            else if (entity is IGeometrieObjekt geometrieObjekt)
            {
                var esriGeometry = GetEsriGeometryFromNetTopoGeometry(geometrieObjekt.GetGeometry(), geometryType);
                rowBuffer[shapeIndex] = esriGeometry;
            }
            else
            {
                rowBuffer[shapeIndex] = null;
            }
        }

        /// <summary>
        /// Each value is converted first and then checked against the string column's length.
        /// Too-long text throws instead of being cut. Example: a 35-character value for a
        /// 30-character field throws an exception that names the field, the table and the limit.
        /// </summary>
        private void WriteFields(BusinessEntity entity, IRowValueAccess rowBuffer, TableFieldDefinition tableFieldDefinition)
        {
            foreach (var fieldDefinition in tableFieldDefinition.OrdinaryFields)
            {
                object value = entity.GetPropertyValue(fieldDefinition.PropertyName);
                value = GetDbCompatibleValue(value);
                if (value is string textvalue && fieldDefinition.Length != null)
                {
                    if (textvalue.Length > fieldDefinition.Length.Value)
                    {
                        throw new InvalidOperationException(
                            $"Value \"{textvalue}\" exceeds limits of field {fieldDefinition.PropertyName} of table {tableFieldDefinition.TableName}. Maximum Length is {fieldDefinition.Length.Value}.");
                    }
                }

                rowBuffer[fieldDefinition.Index] = value;
            }

            // Written by field name on every row, so the table must have a LastModified field.
            rowBuffer["LastModified"] = DateTime.Now;
        }
        /// <summary>
        /// A reference column holds the Id of the referenced entity, or -1 when the property is
        /// null or not a BusinessEntity.
        /// </summary>
        private void WriteReferenceFields(BusinessEntity entity, IRowValueAccess rowBuffer, TableFieldDefinition tableFieldDefinition)
        {
            foreach (var fieldDefinition in tableFieldDefinition.ReferenceFields)
            {
                var referencedEntity = entity.GetPropertyValue(fieldDefinition.PropertyName) as BusinessEntity;
                var referencedId = referencedEntity?.Id ?? -1;
                rowBuffer[fieldDefinition.Index] = referencedId;
            }
        }

        /// <summary>
        /// Maps in-memory types to storable ones. Lists, char arrays, key-value collections and
        /// bitmaps become BLOBs. A TimeSpan becomes total minutes, for example 1 h 30 min gives
        /// 90.0. Dates before year 100 become null, and bool becomes short 1 or 0. Any empty byte
        /// array, including a BLOB that converts to zero bytes, becomes null.
        /// </summary>
        public virtual object GetDbCompatibleValue(object value)
        {
            if (value is char[] chararray)
            {
                value = BLOBConverter.ToBLOB(chararray);
            }
            else if (value is List<string> stringlist)
            {
                value = BLOBConverter.ToBLOB(stringlist);
            }
            else if (value is List<double> doublelist)
            {
                value = BLOBConverter.ToBLOB(doublelist);
            }
            else if (value is List<int> intlist)
            {
                value = BLOBConverter.ToBLOB(intlist);
            }
            else if (value is ICollection<EvdaniaKeyValuePair<TimeSpan, double>> pairlist)
            {
                value = BLOBConverter.ToBLOB(pairlist);
            }
            else if (value is Bitmap bitmap)
            {
                value = BLOBConverter.ToBLOB(bitmap);
            }
            else if (value is TimeSpan)
            {
                var tms = (TimeSpan)value;
                return tms.TotalMinutes;
            }
            else if (value is DateTime)
            {
                // Minimale DateTime value für Datenbank auf NULL setzen
                var date = (DateTime)value;
                if (date < MIN_DATETIME)
                {
                    return null;
                }
            }
            else if (value is bool)
            {
                var boolValue = (bool)value;
                return (short)(boolValue ? 1 : 0);
            }

            // This check also runs on BLOB converter output, because those branches reassign value
            // instead of returning it.
            if (value is byte[] byteArr && byteArr.Length == 0)
            {
                return null;
            }

            return value;
        }

        protected virtual ArcGIS.Core.Geometry.Geometry GetEsriGeometryFromNetTopoGeometry(NetTopologySuite.Geometries.Geometry netTopoGeometry, GeometryType geometryType)
        {
            return _geometryConverter.GetEsriGeometryFromNetTopoGeometry(netTopoGeometry, geometryType, _spatialReference);
        }

        // Einzeldaten aktualisieren, bevor der Datensatz in die GDB geschrieben wird
        public static void UpdateSpecialItemsBefore(BusinessEntity entity)
        {
            if (entity is SonderprofilDO sonderprofilDO)
            {
                sonderprofilDO.UpdateAlteHe6WerteBeforeExport();   // setzt die alten Werte der alter HE6
            }
            else if (entity is TeileinzugsgebietDO teileinzugsgebietDO)
            {
                teileinzugsgebietDO.SetModified();
            }
            else if (entity is WehrDO wehrDO)
            {
                wehrDO.CheckReferences();
            }
            else if (entity is ZeitreiheDO zeitreiheDO)
            {
                zeitreiheDO.UpdateDatenNoChangeNotification();
            }
        }

        /// <summary>
        /// The first matching branch wins. An ITabelle entity exports its table under its own Id,
        /// and a pump also exports its second table. A Zeitmuster entity is exported as a generated
        /// value table.
        /// </summary>
        private void WriteSpecialItems(DatabaseEntity entity)
        {
            if (entity is ITabelle tabelleEntity)
            {
                ExportToDatabase(entity.Id, tabelleEntity.Tabelle);

                // Applies only to pumps that also implement ITabelle, since this check sits inside
                // that branch.
                if (entity is PumpeDO pumpeDO)
                {
                    ExportToDatabase(pumpeDO);
                }
            }
            else if (entity is GipsLaengsschnittDO gipsLaengsschnittDO)
            {
                // The Schieber branch only changes the in-memory entity. Its heights are copied
                // from the upper and lower shafts after the entity's own row has already been
                // written.
                ExportToDatabase(gipsLaengsschnittDO);
            }
            else if (entity is SchieberDO schieberDo)
            {
                // Aktuell wird noch ein fixer SohlhoeheOben-Eintrag in der DB Tabelle KantensohlenhoehenAngepasst benoetigt
                // GDB-übergreifendes Feature, GDB-übergreifende Referenzen
                if (schieberDo.SchachtObenRef != null)
                {
                    ((KanteSohleDO)schieberDo).SohlhoeheOben = schieberDo.SchachtObenRef.Sohlhoehe;
                }

                if (schieberDo.SchachtUntenRef != null)
                {
                    ((KanteSohleDO)schieberDo).SohlhoeheUnten = schieberDo.SchachtUntenRef.Sohlhoehe;
                }
            }
            else if (entity is ZeitmusterDO zeitmusterDO)
            {
                ExportToDatabase(entity.Id, zeitmusterDO.ErzeugeTabelle());
            }
        }

        protected virtual string ObjectIdExtension => Gdb.TemplateGeneratation.TemplateGenerator.EvdaniaExtension;

        /// <summary>
        /// Writes the entity's path into the GipsLaengsschnittTeil table through a fresh table
        /// operator.
        /// </summary>
        private void ExportToDatabase(GipsLaengsschnittDO entity)
        {
            ITableOperator tableOperator = new DirectTableOperatorWithInsertCursor(null);
            using (var tableGipsLaengsschnittTeil = _tableProvider.GetTable(GipsLaengsschnittTeilTableName))
            {
                UpdateGeodatabaseRowsForGipsLaengsschnittTeil(tableOperator, tableGipsLaengsschnittTeil, entity);
            }
        }

        /// <summary>
        /// Replaces all value-table rows for one Id. Existing rows with that Id are deleted first,
        /// then each pair is inserted with a sequence number starting at 1. Example: three pairs
        /// give Reihenfolge values 1, 2 and 3. A null table writes nothing and deletes nothing.
        /// </summary>
        private void ExportToDatabase(int id, FullyObservableCollection<EvdaniaKeyValuePair<double, double>> tabelle)
        {
            if (tabelle == null)
            {
                return;
            }

            using (var tableDefinition = _tabelleninhalte.GetDefinition())
            {
                int idFieldIndex = tableDefinition.FindField("Id");
                int keyFieldIndex = tableDefinition.FindField("KeyWert");
                int valueFieldIndex = tableDefinition.FindField("Wert");
                int orderFieldIndex = tableDefinition.FindField("Reihenfolge");
                int commentFieldIndex = tableDefinition.FindField("Kommentar");
                // The Id is an int, so it goes straight into the where clause as a number.
                var filter = new QueryFilter
                {
                    WhereClause = $"Id = {id}"
                };

                // Deleted rows are reported to the synchronizer by DeleteRows before they are
                // removed.
                DeleteRows(_tabelleninhalte, filter);
                using (var rowsToInsert = _tabelleninhalte.CreateInsertCursor())
                {
                    using (var rowBuffer = _tabelleninhalte.CreateRowBuffer())
                    {
                        int orderFieldValue = 0;
                        foreach (var kv in tabelle)
                        {
                            rowBuffer[idFieldIndex] = id;
                            rowBuffer[keyFieldIndex] = kv.Key;
                            rowBuffer[valueFieldIndex] = kv.Value;
                            rowBuffer[orderFieldIndex] = ++orderFieldValue;
                            // A comment is written only for entries that are EvdaniaTableEntry
                            // instances.
                            if (kv is EvdaniaTableEntry<double, double> tableEntry)
                            {
                                rowBuffer[commentFieldIndex] = tableEntry.Comment;
                            }

                            rowsToInsert.Insert(rowBuffer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The second table needs its own Id. A new Id is assigned when none is set (-1) or when
        /// another pump already uses the same Id. Otherwise the delete-then-insert in the
        /// value-table export would overwrite the other pump's table.
        /// </summary>
        private void ExportToDatabase(PumpeDO pumpe)
        {
            if (pumpe.TabelleRunterId == -1)
            {
                pumpe.TabelleRunterId = _extranSystem.GetNextId();
            }
            else if (_extranSystem.GetEnum<PumpeDO>(p => p.Id != pumpe.Id && p.TabelleRunterId == pumpe.TabelleRunterId).Any())
            {
                pumpe.TabelleRunterId = _extranSystem.GetNextId();
            }

            ExportToDatabase(pumpe.TabelleRunterId, pumpe.TabelleRunter);
        }

        /// <summary>
        /// Searches the table again for the inserted object IDs, so the synchronizer gets real
        /// rows. This does nothing when there is no synchronizer or no new rows.
        /// </summary>
        private void RegisterNewRows(ITable table, List<long> oids)
        {
            if (Synchronizer == null || !oids.Any())
            {
                return;
            }

            var filter = new QueryFilter()
            {
                WhereClause = QueryHelper.CreateOidInListQuery(table, oids)
            };

            using (var cursor = table.Search(filter))
            {
                while (cursor.MoveNext())
                {
                    Synchronizer.RegisterNewRow(cursor.Current);
                }
            }
        }

        /// <summary>
        /// Matching rows are read and reported before Delete runs, because they can no longer be
        /// read after removal.
        /// </summary>
        private void DeleteRows(ITable table, QueryFilter filter)
        {
            if (Synchronizer != null)
            {
                using (var rowCursor = table.Search(filter))
                {
                    while (rowCursor.MoveNext())
                    {
                        Synchronizer.RegisterDeletedRow(rowCursor.Current);
                    }
                }
            }

            table.Delete(filter);
        }

        /// <summary>
        /// Writes one row per entity, keyed by the entity's Id. RisikoklasseRef is set only when
        /// the Risikoklasse name is non-empty and an object of that name exists in the system.
        /// Otherwise the key is not in the dictionary at all.
        /// </summary>
        public static void UpdateGeodatabaseRowsForSchachtLangzeitExtensions(ITableOperator tableOperator, ITable table,
            HashSet<ISchachtLangzeitExt> entities, ExtranSystem extranSystem)
        {
            // Create calls are only valid between PreparteCreate and FinalizeCreate for the same
            // table.
            tableOperator.PreparteCreate(table);

            foreach (var entitySchachtLangzeitExt in entities)
            {
                var valueDictionary = new Dictionary<string, object>();
                valueDictionary["Id"] = ((BusinessEntity)entitySchachtLangzeitExt).Id;
                valueDictionary["Bagatellgrenze"] = entitySchachtLangzeitExt.SchachtLangzeitExt_Bagatellgrenze;
                // The Bebauungsklasse value is stored as an int.
                valueDictionary["Bebauungsklasse"] = (int)entitySchachtLangzeitExt.SchachtLangzeitExt_Bebauungsklasse;
                valueDictionary["Bezugsniveau"] = entitySchachtLangzeitExt.SchachtLangzeitExt_Bezugsniveau;
                valueDictionary["HydrZustandsklasse"] = entitySchachtLangzeitExt.SchachtLangzeitExt_HydrZustandsklasse;
                valueDictionary["Risikoklasse"] = entitySchachtLangzeitExt.SchachtLangzeitExt_Risikoklasse;
                if (!string.IsNullOrEmpty(entitySchachtLangzeitExt.SchachtLangzeitExt_Risikoklasse))
                {
                    var risikoklasseDO = extranSystem.GetByName<RisikoklasseDO>(entitySchachtLangzeitExt.SchachtLangzeitExt_Risikoklasse);
                    if (risikoklasseDO != null)
                    {
                        valueDictionary["RisikoklasseRef"] = risikoklasseDO.Id;
                    }
                }

                valueDictionary["ZulUeberflutungshaeufigkeit"] = entitySchachtLangzeitExt.SchachtLangzeitExt_ZulUeberflutungshaeufigkeit;
                valueDictionary["ZulUeberstauhaeufigkeit"] = entitySchachtLangzeitExt.SchachtLangzeitExt_ZulUeberstauhaeufigkeit;
                valueDictionary["ZulUeberstauvolumen"] = entitySchachtLangzeitExt.SchachtLangzeitExt_ZulUeberstauvolumen;
                tableOperator.Create(table, valueDictionary);
            }

            tableOperator.FinalizeCreate();
        }

        /// <summary>
        /// Writes one row per entity with the same prepare, create and finalize sequence, keyed by
        /// the entity's Id.
        /// </summary>
        public static void UpdateGeodatabaseRowsForHaltungLangzeitExtensions(ITableOperator tableOperator, ITable table, HashSet<IHaltungLangzeitExt> entities)
        {
            tableOperator.PreparteCreate(table);

            foreach (var entityHaltungLangzeitExt in entities)
            {
                var valueDictionary = new Dictionary<string, object>();
                valueDictionary["Id"] = ((BusinessEntity)entityHaltungLangzeitExt).Id;
                valueDictionary["HydrZustandsklasse"] = entityHaltungLangzeitExt.HaltungLangzeitExt_HydrZustandsklasse;
                valueDictionary["RegenspendeHaeufigkeit"] = entityHaltungLangzeitExt.HaltungLangzeitExt_RegenspendeHaeufigkeit;
                valueDictionary["Bebauungsklasse"] = (int)entityHaltungLangzeitExt.HaltungLangzeitExt_Bebauungsklasse;
                tableOperator.Create(table, valueDictionary);
            }

            tableOperator.FinalizeCreate();
        }

        // Pfad der Haltung und Dummy-Eintrag am Ende der Haltung in "GipsLaengsschnittTeil" speichern.
        public static void UpdateGeodatabaseRowsForGipsLaengsschnittTeil(ITableOperator tableOperator, ITable table, 
                                                        GipsLaengsschnittDO entity)
        {
            // An empty path writes no rows, not even the dummy row. Each link that GetLink returns
            // gives a row numbered by its link index. Links it rejects leave a gap in Nummer.
            // Example: with three links all returned, rows 0, 1 and 2 are followed by dummy row 3
            // holding LastNode and an empty Kante.
            if (!entity.Pfad.Empty)
            {
                tableOperator.PreparteCreate(table);
                // GetLink fills these by ref on each call. They are created once and reused across
                // the loop.
                var node = "";
                var edge = "";
                var reli = "";
                for (var i = 0; i < entity.Pfad.CountLinks; i++)
                {
                    if (entity.Pfad.GetLink(i, ref node, ref edge, ref reli))
                    {
                        var valueDictionary = new Dictionary<string, object>
                        {
                            ["Id"] = entity.Id,
                            ["Nummer"] = i,
                            ["Knoten"] = node,
                            ["Kante"] = edge
                        };
                        tableOperator.Create(table, valueDictionary);
                    }
                }
                
                // Dummy-Item
                var valueOfDummyEntry = new Dictionary<string, object>
                {
                    ["Id"] = entity.Id,
                    ["Nummer"] = entity.Pfad.CountLinks,
                    ["Knoten"] = entity.Pfad.LastNode,
                    ["Kante"] = string.Empty
                };
                
                tableOperator.Create(table, valueOfDummyEntry);
                tableOperator.FinalizeCreate();
            }
        }

        /// <summary>
        /// Writes one row per entity, copying each loss parameter from the extension interface into
        /// the column of the same name.
        /// </summary>
        public static void UpdateGeodatabaseRowsForHaltungVerlustExtensions(ITableOperator tableOperator, ITable table, HashSet<IHaltungVerlustExt> entities)
        {
            tableOperator.PreparteCreate(table);

            foreach (var entityHaltungVerlustExt in entities)
            {
                var valueDictionary = new Dictionary<string, object>();
                valueDictionary["Id"] = ((BusinessEntity)entityHaltungVerlustExt).Id;
                valueDictionary["EinzelrohrAnzahl"] = entityHaltungVerlustExt.HaltungVerlustExt_EinzelrohrAnzahl;
                valueDictionary["EinzelrohrLaenge"] = entityHaltungVerlustExt.HaltungVerlustExt_EinzelrohrLaenge;
                valueDictionary["FaktorVoll"] = entityHaltungVerlustExt.HaltungVerlustExt_FaktorVoll;
                valueDictionary["HausAnschlAnzahl"] = entityHaltungVerlustExt.HaltungVerlustExt_HausAnschlAnzahl;
                valueDictionary["HausAnschlDurchmesser"] = entityHaltungVerlustExt.HaltungVerlustExt_HausAnschlDurchmesser;
                valueDictionary["RauheitRohr"] = entityHaltungVerlustExt.HaltungVerlustExt_RauheitRohr;
                valueDictionary["Rauheit_Alt"] = entityHaltungVerlustExt.HaltungVerlustExt_Rauheit_Alt;
                valueDictionary["Regelschacht"] = entityHaltungVerlustExt.HaltungVerlustExt_Regelschacht;
                valueDictionary["RohrverbAnzahl"] = entityHaltungVerlustExt.HaltungVerlustExt_RohrverbAnzahl;
                valueDictionary["StrassenEinlAnzahl"] = entityHaltungVerlustExt.HaltungVerlustExt_StrassenEinlAnzahl;
                valueDictionary["StrassenEinlDurchmesser"] = entityHaltungVerlustExt.HaltungVerlustExt_StrassenEinlDurchmesser;
                valueDictionary["SummeRaubeiwert"] = entityHaltungVerlustExt.HaltungVerlustExt_SummeRaubeiwert;
                valueDictionary["VerlBeiWertStrEinlauf"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiWertStrEinlauf; 
                valueDictionary["VerlBeiwEinzelrohr"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwEinzelrohr;
                valueDictionary["VerlBeiwStroemZusammenfrng"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwStroemZusammenfrng;
                valueDictionary["VerlBeiwertHausAnschl"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwertHausAnschl;
                valueDictionary["VerlBeiwertRohr"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwertRohr;
                valueDictionary["VerlBeiwertRohrverb"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwertRohrverb;
                valueDictionary["VerlBeiwertSchacht"] = entityHaltungVerlustExt.HaltungVerlustExt_VerlBeiwertSchacht;
                valueDictionary["VerwendeVBWStroemungsZF"] = entityHaltungVerlustExt.HaltungVerlustExt_VerwendeVBWStroemungsZF;
                valueDictionary["WinkelSchacht"] = entityHaltungVerlustExt.HaltungVerlustExt_WinkelSchacht;
                tableOperator.Create(table, valueDictionary);
            }

            tableOperator.FinalizeCreate();
        }
    }
}
