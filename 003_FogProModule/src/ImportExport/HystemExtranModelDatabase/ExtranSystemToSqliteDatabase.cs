/*
 * Writes an ExtranSystem into an SQLite model database and adapts values and geometries to what
 * that database stores. Dates become text and empty strings become null. The shape field is found
 * by field type, and empty geometries are written as null rather than as empty shapes.
 */
using FogProModule.Common.GeometryUtils;
using FogProModule.ProxyInterfaces;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;
using System;
using System.Linq;
using FieldType = ArcGIS.Core.Data.FieldType;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;

namespace FogProModule.ImportExport.HystemExtranModelDatabase
{
    internal class ExtranSystemToSqliteDatabase : ExtranSystemToDatabase
    {
        private const string DATE_TIME_PATTERN = "yyyy-MM-dd HH:mm:ss";

        public ExtranSystemToSqliteDatabase(ExtranSystem extranSystem, ITableProvider tableProvider, INetTopologyGeometryConverter converter, SpatialReference spatialReference) : base(extranSystem, tableProvider, converter, spatialReference)
        {
        }

        protected override string ObjectIdExtension => string.Empty;

        protected override string GetShapeField(ITableDefinition tableDefinition)
        {
            // Returns the name of the first field typed Geometry, or null when the table has none.
            return tableDefinition.GetFields().FirstOrDefault(f => f.FieldType == FieldType.Geometry)?.Name;
        }

        public override object? GetDbCompatibleValue(object value)
        {
            if (value is DateTime time)
            {
                // Dates are stored as text in the same pattern ExtranSystemProviderSqlite parses
                // on read, so values round-trip between the two classes.
                return time.ToString(DATE_TIME_PATTERN);
            }
            // Only the exact empty string is mapped to null; whitespace-only strings go on to the
            // base conversion.
            if(value is string valueString && valueString == "")
            {
                return null;
            }
            return base.GetDbCompatibleValue(value);
        }

        protected override ArcGIS.Core.Geometry.Geometry? GetEsriGeometryFromNetTopoGeometry(Geometry netTopoGeometry, GeometryType geometryType)
        {
            var geometry = base.GetEsriGeometryFromNetTopoGeometry(netTopoGeometry, geometryType);

            if(geometry is null || geometry.IsEmpty)
            {
                return null;
            }

            return geometry;
        }
    }
}
