// Stands in for ArcGIS.Core.Data.Field of the ArcGIS Pro SDK: one column of a table as the definition reports it.
namespace ArcGIS.Core.Data
{
    public sealed class Field
    {
        internal Field(string name, string aliasName, FieldType fieldType, int length, bool isNullable, bool isEditable)
        {
            Name = name;
            AliasName = string.IsNullOrEmpty(aliasName) ? name : aliasName;
            FieldType = fieldType;
            Length = length;
            IsNullable = isNullable;
            IsEditable = isEditable;
        }

        public string Name { get; }

        public string AliasName { get; }

        public FieldType FieldType { get; }

        /// <summary>Maximum text length for string fields; the storage size for the others.</summary>
        public int Length { get; }

        public bool IsNullable { get; }

        /// <summary>False for the object id and the shape's area and length fields, which the geodatabase keeps.</summary>
        public bool IsEditable { get; }

        public override string ToString() => Name;
    }
}
