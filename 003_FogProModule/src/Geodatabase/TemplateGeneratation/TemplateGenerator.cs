/*
 * Creates the Model.gdb file geodatabase through geoprocessing and builds its schema from
 * TableInfo definitions with SchemaBuilder. CreateTablesAsync creates every definition, while
 * CreateMissingTablesAndFieldsAsync creates only absent tables and appends absent fields to
 * existing ones. Both run their schema work through QueuedTaskProxy.Run with the given progressor.
 * A definition with a known geometry type becomes a feature class in the spatial reference given
 * to the constructor; others become plain tables. Table names and field lists pass through the
 * same name conversion, objectid renaming and field ordering in both paths.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using FogProModule.Common.ProgressBars;
using FogProModule.Properties;
using FogProModule.Proxies;
using Evdania.IO.Logger;
using Evdania.IO.Files;
using Evdania.IO.EvdaniaPaths;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core.Geoprocessing;

namespace FogProModule.Gdb.TemplateGeneratation
{
    internal class TemplateGenerator
    {
        private readonly SpatialReference _spatialReference;
        private const string geodatabaseName = "Model.gdb";
        public const string EvdaniaExtension = "_evdania";

        public TemplateGenerator(SpatialReference spatialReference)
        {
            _spatialReference = spatialReference;
        }

        public async Task GenerateGeodatabaseTemplateAsync(string parentDirectory)
        {
            var result = await this.CreateNewGeodatabase(parentDirectory);
            // Each geoprocessing error is logged with its code before a generic exception is
            // thrown; on success nothing is returned.
            if (result.IsFailed)
            {
                foreach (var msg in result.ErrorMessages)
                {
                    Log.Message($"Geoprocessing Error: Code = {msg.ErrorCode}: {msg.Text}");
                }
                throw new Exception("Failed to create geodatabase");
            }
        }

        private async Task<IGPResult> CreateNewGeodatabase(string parentDirectory)
        {
            var version = "Current";
            return await GdbHelper.CreateNewGeodatabase(parentDirectory, geodatabaseName, version);
        }

        public async Task CreateTablesAsync(string geodatabasePath, IEnumerable<TableInfo> tableDefinitions, IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(() =>
            {
                CreateTables(geodatabasePath, tableDefinitions);
            }, progressor);
        }

        private void CreateTables(string geodatabasePath, IEnumerable<TableInfo> tableDefinitions)
        {
            // Each table is built by its own SchemaBuilder, so a failure throws out of the loop
            // after earlier tables have already been built.
            using (var geodatabase = new ArcGIS.Core.Data.Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath))))
            {
                foreach (var tableDefinition in tableDefinitions)
                {
                    CreateTable(geodatabase, tableDefinition);
                }
            }
        }

        public async Task CreateMissingTablesAndFieldsAsync(string geodatabasePath, IEnumerable<TableInfo> tableDefinitions, IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(() =>
            {
                CreateMissingTablesAndFields(geodatabasePath, tableDefinitions);
            }, progressor);
        }

        private void CreateMissingTablesAndFields(string geodatabasePath, IEnumerable<TableInfo> tableDefinitions)
        {
            using (var geodatabase = new ArcGIS.Core.Data.Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath))))
            {
                // Names of both tables and feature classes are collected, so a definition matching
                // either kind counts as existing; the default HashSet comparer is case-sensitive,
                // so a name differing only in case is treated as missing.
                var existingTableOrFeatureClassNames = geodatabase.GetDefinitions<TableDefinition>()
                    .Select(d => d.GetName()).ToHashSet();
                var existingFeatureClassNames = geodatabase.GetDefinitions<FeatureClassDefinition>()
                    .Select(d => d.GetName()).ToHashSet();
                existingTableOrFeatureClassNames.UnionWith(existingFeatureClassNames);
                foreach (var tableDefinition in tableDefinitions)
                {
                    // The converted name is compared, so "A$B" matches an existing "A_B".
                    var tableName = GetFogProTableName(tableDefinition.TableName);
                    if (!existingTableOrFeatureClassNames.Contains(tableName))
                    {
                        CreateTable(geodatabase, tableDefinition);

                    }
                    else
                    {
                        CreateMissingFields(geodatabase, tableDefinition);
                    }
                }
            }
        }

        private void CreateMissingFields(ArcGIS.Core.Data.Geodatabase geodatabase, TableInfo tableDefinition)
        {
            var tableName = GetFogProTableName(tableDefinition.TableName);
            // Uses the same feature-class rule as CreateTable, so the definition must match the
            // kind of the existing item or GetDefinition looks up the wrong type.
            var isFeatureClass = tableDefinition.EsriGeometryType != GeometryType.Unknown;
            var existingTableDescription = GetTableDescription(geodatabase, tableName, isFeatureClass);
            var fieldDescriptions = GetFieldDescriptions(tableDefinition);
            var existingFieldsNames = existingTableDescription.FieldDescriptions.Select(f => f.Name).ToHashSet();
            // Fields are matched by exact name only; existing fields are never removed, and
            // differences in type, length or nullability are not changed.
            var newFieldDescriptions = fieldDescriptions.Where(fieldDescription => !existingFieldsNames.Contains(fieldDescription.Name)).ToList();
            if (!newFieldDescriptions.Any())
            {
                return;
            }

            foreach (var newFieldDescription in newFieldDescriptions)
            {
                // Added fields are made nullable whatever IsNullable the TableInfo states.
                newFieldDescription.IsNullable = true;
            }

            // Modify receives the full field list, existing fields first, then the new ones in
            // their sorted order, so new fields land at the end of the table.
            var modifiedFieldDescriptions = new List<FieldDescription>(existingTableDescription.FieldDescriptions);
            modifiedFieldDescriptions.AddRange(newFieldDescriptions);

            var modifiedTableDescription = CreateModifiedTableDescription(existingTableDescription, modifiedFieldDescriptions);
            var schemaBuilder = new SchemaBuilder(geodatabase);
            schemaBuilder.Modify(modifiedTableDescription);

            var success = schemaBuilder.Build();
            if (!success)
            {
                throw new Exception(string.Format(Resources.FehlerBeimHinzufuegenVonFeldernInTabelle, tableName));
            }
        }

        private TableDescription GetTableDescription(ArcGIS.Core.Data.Geodatabase geodatabase, string tableName, bool isFeatureClass)
        {
            TableDescription tableDescription;
            if (isFeatureClass)
            {
                tableDescription = new FeatureClassDescription(
                    geodatabase.GetDefinition<FeatureClassDefinition>(tableName));
            }
            else
            {
                tableDescription = new TableDescription(
                    geodatabase.GetDefinition<TableDefinition>(tableName));
            }
            return tableDescription;
        }

        private TableDescription CreateModifiedTableDescription(TableDescription originalTableDescription, List<FieldDescription> modifiedFieldDescriptions)
        {
            TableDescription modifiedTableDescription;
            // An existing feature class keeps its original ShapeDescription, so its geometry type
            // and spatial reference are unchanged.
            if (originalTableDescription is FeatureClassDescription originalFeatureClassDescription)
            {
                modifiedTableDescription = new FeatureClassDescription(
                    originalTableDescription.Name, modifiedFieldDescriptions, originalFeatureClassDescription.ShapeDescription);
            }
            else
            {
                modifiedTableDescription = new TableDescription(
                    originalTableDescription.Name, modifiedFieldDescriptions);
            }
            return modifiedTableDescription;
        }

        private void CreateTable(ArcGIS.Core.Data.Geodatabase geodatabase, TableInfo tableDefinition)
        {
            var fieldDescriptions = GetFieldDescriptions(tableDefinition);
            var tableName = GetFogProTableName(tableDefinition.TableName);
            TableDescription tableDescription;
            if (tableDefinition.EsriGeometryType != GeometryType.Unknown)
            {
                // New feature classes use _spatialReference from the constructor, not anything
                // stored in the TableInfo.
                var shapeDescription = new ShapeDescription(tableDefinition.EsriGeometryType, _spatialReference);
                tableDescription = new FeatureClassDescription(tableName, fieldDescriptions, shapeDescription);
            }
            else
            {
                tableDescription = new TableDescription(tableName, fieldDescriptions);
            }
            var schemaBuilder = new SchemaBuilder(geodatabase);
            schemaBuilder.Create(tableDescription);
            var success = schemaBuilder.Build();
            if (!success)
            {
                throw new Exception(string.Format(Resources.FehlerBeimErstellenVonTabelle, tableName));
            }
        }

        private string GetFogProTableName(string tableName)
        {
            // Every '$' becomes '_', e.g. "A$B" becomes "A_B"; other names pass unchanged.
            if (tableName.Contains('$'))
            {
                tableName = tableName.Replace('$', '_');
            }
            return tableName;
        }

        private List<FieldDescription> GetFieldDescriptions(TableInfo tableDefinition)
        {
            var fieldDescriptions = new List<FieldDescription>();
            foreach (var fieldInfo in tableDefinition.Fields)
            {
                var fieldName = fieldInfo.FieldName;
                // A model field named objectid (any case) is renamed with the "_evdania" suffix
                // so that it does not clash with the geodatabase's own OBJECTID field.
                if (fieldName.ToLower() == "objectid")
                {
                    fieldName += EvdaniaExtension;
                }
                var fieldDescription = new FieldDescription(fieldName, fieldInfo.ArcGisFieldType)
                {
                    IsNullable = fieldInfo.IsNullable,
                };
                // Length is set only for string fields; StringLength is ignored for other types.
                if (fieldInfo.ArcGisFieldType == FieldType.String)
                {
                    fieldDescription.Length = fieldInfo.StringLength;
                }
                fieldDescriptions.Add(fieldDescription);
            }
            return SortFieldDescriptions(fieldDescriptions);
        }

        private List<FieldDescription> SortFieldDescriptions(List<FieldDescription> unsortedFieldDescriptions)
        {
            // ID direkt nach OBJECTID einfügen wenn vorhanden, ansonsten direkt an den Anfang setzen
            var sortedFieldDescriptions = new List<FieldDescription>();
            // Matching is case-insensitive through ToUpper, and Find takes only the first match,
            // so a second field named id in another case is sorted with the rest.
            var idField = unsortedFieldDescriptions.Find(f => f.Name.ToUpper() == "ID");
            if (idField != null)
            {
                sortedFieldDescriptions.Add(idField);
                unsortedFieldDescriptions.Remove(idField);
            }

            // Name direkt nach ID oder ganz vorne einfügen wenn eins von beiden vorhanden ist
            var nameField = unsortedFieldDescriptions.Find(f => f.Name.ToUpper() == "NAME");
            if (nameField != null)
            {
                sortedFieldDescriptions.Add(nameField);
                unsortedFieldDescriptions.Remove(nameField);
            }

            // Restliche Felder sortieren
            unsortedFieldDescriptions.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

            // Alle sortierten Felder zusammenführen
            sortedFieldDescriptions.AddRange(unsortedFieldDescriptions);
            // The input list is changed by the Remove and Sort calls, and the result is a separate
            // list.
            return sortedFieldDescriptions;
        }
    }
}
