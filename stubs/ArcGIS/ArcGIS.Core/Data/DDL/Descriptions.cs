// Stands in for the schema descriptions of the ArcGIS Pro SDK (ArcGIS.Core.Data.DDL.FieldDescription, TableDescription, FeatureClassDescription, ShapeDescription, AttributeIndexDescription, TableToken).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Data.DDL
{
    using ArcGIS.Core.Geometry;

    public class FieldDescription
    {
        public FieldDescription(string name, FieldType fieldType)
        {
            Name = name;
            FieldType = fieldType;
            Length = fieldType == FieldType.String ? 255 : 0;
        }

        internal FieldDescription(Field field)
        {
            Name = field.Name;
            AliasName = field.AliasName;
            FieldType = field.FieldType;
            Length = field.Length;
            IsNullable = field.IsNullable;
        }

        public string Name { get; set; }

        public string AliasName { get; set; }

        public FieldType FieldType { get; set; }

        public int Length { get; set; }

        public bool IsNullable { get; set; } = true;

        public static FieldDescription CreateObjectIDField(string name = "OBJECTID")
            => new FieldDescription(name, FieldType.OID) { IsNullable = false };

        public static FieldDescription CreateStringField(string name, int length)
            => new FieldDescription(name, FieldType.String) { Length = length };
    }

    public sealed class ShapeDescription
    {
        public ShapeDescription(GeometryType geometryType, SpatialReference spatialReference)
        {
            GeometryType = geometryType;
            SpatialReference = spatialReference;
        }

        /// <summary>The name of the shape field.</summary>
        public string Name { get; set; } = "SHAPE";

        public GeometryType GeometryType { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public bool HasZ { get; set; }

        public bool HasM { get; set; }
    }

    public class TableDescription
    {
        public TableDescription(string name, IEnumerable<FieldDescription> fieldDescriptions)
        {
            Name = name;
            FieldDescriptions = fieldDescriptions.ToList();
        }

        /// <summary>Describes an existing table.</summary>
        public TableDescription(TableDefinition tableDefinition)
            : this(tableDefinition.GetName(), tableDefinition.GetFields().Select(f => new FieldDescription(f)))
        {
        }

        /// <summary>Describes a table created earlier in the same schema build.</summary>
        public TableDescription(TableToken tableToken)
            : this(tableToken.Description.Name, tableToken.Description.FieldDescriptions)
        {
        }

        public string Name { get; set; }

        public string AliasName { get; set; }

        public IReadOnlyList<FieldDescription> FieldDescriptions { get; set; }
    }

    public sealed class FeatureClassDescription : TableDescription
    {
        public FeatureClassDescription(string name, IEnumerable<FieldDescription> fieldDescriptions, ShapeDescription shapeDescription)
            : base(name, fieldDescriptions)
        {
            ShapeDescription = shapeDescription;
        }

        /// <summary>Describes an existing feature class; the shape field is left out of the field list.</summary>
        public FeatureClassDescription(FeatureClassDefinition featureClassDefinition)
            : base(featureClassDefinition.GetName(), featureClassDefinition.GetFields()
                .Where(f => !string.Equals(f.Name, featureClassDefinition.GetShapeField(), StringComparison.OrdinalIgnoreCase))
                .Select(f => new FieldDescription(f)))
        {
            ShapeDescription = new ShapeDescription(featureClassDefinition.GetShapeType(), featureClassDefinition.GetSpatialReference())
            {
                Name = featureClassDefinition.GetShapeField(),
                HasZ = featureClassDefinition.HasZ(),
                HasM = featureClassDefinition.HasM(),
            };
        }

        public ShapeDescription ShapeDescription { get; set; }
    }

    public sealed class AttributeIndexDescription
    {
        public AttributeIndexDescription(string name, TableDescription tableDescription, IReadOnlyList<string> fieldNames)
        {
            Name = name;
            Table = tableDescription;
            FieldNames = fieldNames;
        }

        public string Name { get; }

        public TableDescription Table { get; }

        public IReadOnlyList<string> FieldNames { get; }
    }

    /// <summary>What <see cref="SchemaBuilder.Create(TableDescription)"/> hands back for later steps of the same build.</summary>
    public class Token
    {
        internal Token()
        {
        }
    }

    public sealed class TableToken : Token
    {
        internal TableToken(TableDescription description)
        {
            Description = description;
        }

        internal TableDescription Description { get; }
    }

    public sealed class AttributeIndexToken : Token
    {
        internal AttributeIndexToken()
        {
        }
    }
}
