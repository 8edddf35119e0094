/*
 * Mutable description of one table: its name, its shape field and geometry type, and its ordinary
 * and reference field lists, which stay null until assigned.
 */
using ArcGIS.Core.Geometry;
using System.Collections.Generic;

namespace FogProModule.ImportExport
{
    internal class TableFieldDefinition
    {
        public string? TableName { get; set; }

        public int ShapeIndex { get; set; }

        public string? ShapeFieldName { get; set; }

        public GeometryType GeometryType { get; set; }

        public List<FieldDefinition> OrdinaryFields { get; set; }

        public List<FieldDefinition> ReferenceFields { get; set; }
    }
}
