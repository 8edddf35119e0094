/*
 * Turns a tabular response of columns and rows into a new feature class in a geodatabase.
 * ToFeatureClass validates the name, builds a description from the column metadata, creates the
 * schema on the ArcGIS Pro worker thread and, if that succeeds, inserts one feature per response
 * row. A column named geometry in any letter case becomes the shape, read from WKT. Every other
 * column becomes an attribute field whose name is the column name made valid and whose alias is
 * the raw name. Column order in the metadata must match value order in each row, because both are
 * indexed by the same position.
 */
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.Utils;
using Evdania.ViewerSrv.Proto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geodatabase = FogProModule.Proxies.GeodatabaseProxy;
using FogProModule.Common.GeometryUtils;

namespace FogProModule.ResultManager
{
    internal class ProtobufFeatureClassAdapter
    {
        readonly TableDataResponse _tableData;
        readonly Geodatabase _gdb;
        /// <summary>
        /// Set by ToFeatureClass and read by PopulateFeatureClass for the shape field name, so it
        /// holds a value only once ToFeatureClass has run.
        /// </summary>
        FeatureClassDescription _featureClassDescription;
        readonly SpatialReference _spatialReference;

        internal ProtobufFeatureClassAdapter(TableDataResponse tableData, Geodatabase gdb, SpatialReference spatialReference)
        {
            _spatialReference = spatialReference;
            _tableData = tableData;
            _gdb = gdb;
        }

        internal async Task<bool> ToFeatureClass(string featureClassName, GeometryType geomType)
        {
            // The same validated name is used to build and then to open the feature class, so both
            // steps agree.
            featureClassName = ArcGISProDescriptorValidator.MakeDescriptorValid(featureClassName);
            _featureClassDescription = GetFeatureClassDescription(featureClassName, geomType);

            var shapeName = _featureClassDescription.ShapeDescription.GeometryType;

            bool success = false;
            await QueuedTask.Run(() =>
            {
                SchemaBuilder builder = new SchemaBuilder(_gdb.InternalGeodatabase);
                builder.Create(_featureClassDescription);
                success = builder.Build();

                // Rows are inserted only when the schema build succeeded. Otherwise nothing is
                // written and false is returned, so the caller reports the failure.
                if (success)
                {
                    PopulateFeatureClass(featureClassName, geomType);
                }
            },TaskCreationOptions.None);
            return success;
        }

        private void PopulateFeatureClass(string featureClassName, GeometryType geometryType)
        {
            FeatureClass featureClass = _gdb.InternalGeodatabase.OpenDataset<FeatureClass>(featureClassName);
            // One insert cursor and one row buffer serve all rows; each row's values are written
            // into the buffer and Insert adds it as a new feature.
            using (var insertCursor = featureClass.CreateInsertCursor())
            using (var rowBuffer = featureClass.CreateRowBuffer())
            {
                //netTop corresponds to mapframe spatial reference
                var netTopConverter = new NetTopoGeometryConverter();
                foreach (Evdania.ViewerSrv.Proto.Row row in _tableData.Rows)
                {
                    // Index i addresses both the row's values and the column metadata, so the
                    // third value belongs to the third column.
                    for (int i = 0; i < row.Values.Count; i++)
                    {
                        if (_tableData.ColumnMetadata[i].Name.ToLower() == "geometry")
                        {
                            // create geometry
                            rowBuffer[_featureClassDescription.ShapeDescription.Name] = netTopConverter.GetEsriGeometryFromWkt(row.Values[i].StringValue, geometryType, null);
                            continue;
                        }

                        // Values go to the field made from the column's name: the feature class has
                        // its object id and shape fields besides the columns.
                        var field = ArcGISProDescriptorValidator.MakeDescriptorValid(_tableData.ColumnMetadata[i].Name);
                        // A value with no case set is stored as a database null.
                        if (row.Values[i].ValueCase == Value.ValueOneofCase.None)
                        {
                            rowBuffer[field] = DBNull.Value;
                            continue;
                        }
                        // Each value is read from the member matching the column's declared type;
                        // a Boolean goes into the small integer field that CreateFieldDescriptions
                        // defines for it.
                        switch (_tableData.ColumnMetadata[i].Type)
                        {
                            case DataType.String:
                                rowBuffer[field] = row.Values[i].StringValue;
                                break;
                            case DataType.Double:
                                rowBuffer[field] = row.Values[i].DoubleValue;
                                break;
                            case DataType.Integer:
                                rowBuffer[field] = row.Values[i].IntValue;
                                break;
                            case DataType.Boolean:
                                rowBuffer[field] = row.Values[i].BoolValue;
                                break;
                            default:
                                break;
                        }
                    }
                    insertCursor.Insert(rowBuffer);
                }
            }
        }

        private ArcGIS.Core.Data.DDL.FeatureClassDescription GetFeatureClassDescription(string featureClassName, GeometryType geomType)
        {
            List<FieldDescription> fieldDescriptions = CreateFieldDescriptions(_tableData);

            // Shapes carry neither Z nor M values and use the spatial reference given to the
            // constructor.
            ShapeDescription shapeDescription = new ShapeDescription(geomType, _spatialReference)
            {
                HasM = false,
                HasZ = false
            };

            return new FeatureClassDescription(featureClassName, fieldDescriptions, shapeDescription);
        }

        private List<FieldDescription> CreateFieldDescriptions(TableDataResponse tableDataResponse)
        {
            var fieldDescriptions = new List<FieldDescription>();
            foreach (var column in tableDataResponse.ColumnMetadata)
            {
                // The geometry column gets no attribute field, since it fills the shape field
                // instead.
                if (column.Name.ToLower() == "geometry") continue;

                FieldType fieldType;
                switch (column.Type)
                {
                    case DataType.String:
                        fieldType = FieldType.String;
                        break;
                    case DataType.Integer:
                        fieldType = FieldType.Integer;
                        break;
                    case DataType.Double:
                        fieldType = FieldType.Double;
                        break;
                    // Booleans are stored as small integers, and any type not listed becomes a
                    // string field.
                    case DataType.Boolean:
                        fieldType = FieldType.SmallInteger;
                        break;
                    default:
                        fieldType = FieldType.String; break;
                }
                // The alias keeps the column name as sent, while the field name is the validated
                // one, the same name PopulateFeatureClass computes when writing values.
                fieldDescriptions.Add(new FieldDescription(ArcGISProDescriptorValidator.MakeDescriptorValid(column.Name), fieldType) { AliasName = column.Name });
            }
            return fieldDescriptions;
        }
    }
}
