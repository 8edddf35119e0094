// Stands in for the definitions of the ArcGIS Pro SDK (ArcGIS.Core.Data.Definition, TableDefinition, FeatureClassDefinition): the schema of a dataset.
using System;
using System.Collections.Generic;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    public abstract class Definition : IDisposable
    {
        public abstract string GetName();

        public void Dispose()
        {
        }
    }

    public class TableDefinition : Definition
    {
        internal TableDefinition(TableSchema schema)
        {
            Schema = schema;
        }

        internal TableSchema Schema { get; }

        public override string GetName() => Schema.Name;

        public IReadOnlyList<Field> GetFields() => Schema.Fields.AsReadOnly();

        /// <summary>The index of the field (case is ignored), or -1.</summary>
        public int FindField(string name) => Schema.FindField(name);

        public string GetObjectIDField() => Schema.OidField;
    }

    public sealed class FeatureClassDefinition : TableDefinition
    {
        internal FeatureClassDefinition(TableSchema schema) : base(schema)
        {
        }

        public string GetShapeField() => Schema.ShapeField;

        public GeometryType GetShapeType() => Schema.ShapeType;

        public SpatialReference GetSpatialReference() => Schema.SpatialReference;

        /// <summary>The field the geodatabase keeps the area in, or an empty string.</summary>
        public string GetAreaField() => Schema.AreaField;

        /// <summary>The field the geodatabase keeps the length (perimeter) in, or an empty string.</summary>
        public string GetLengthField() => Schema.LengthField;

        public bool HasZ() => Schema.HasZ;

        public bool HasM() => Schema.HasM;
    }
}
