// Stands in for ArcGIS.Core.Data.Row, Feature and RowBuffer of the ArcGIS Pro SDK: one record of a table, and the values for a new one.
using System;
using System.Collections.Generic;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    public class Row : IDisposable
    {
        private readonly object[] _values;

        internal Row(Table table, object[] values, long objectId)
        {
            Table = table;
            _values = values;
            ObjectId = objectId;
        }

        internal Table Table { get; }

        internal long ObjectId { get; }

        internal object[] RawValues => _values;

        /// <summary>The value of the field; DBNull.Value where it has none.</summary>
        public object this[string fieldName]
        {
            get => _values[IndexOf(fieldName)];
            set => this[IndexOf(fieldName)] = value;
        }

        public object this[int fieldIndex]
        {
            get => _values[fieldIndex];
            set => _values[fieldIndex] = value ?? DBNull.Value;
        }

        public long GetObjectID() => ObjectId;

        public IReadOnlyList<Field> GetFields() => Table.Schema.Fields.AsReadOnly();

        public Table GetTable() => Table;

        /// <summary>Writes the row's values back to its table.</summary>
        public void Store() => Table.Update(this);

        public void Delete() => Table.DeleteRow(ObjectId);

        /// <summary>
        /// Does nothing in this stub, whereas disposing a row in the ArcGIS Pro SDK releases the
        /// native resources behind it.
        /// </summary>
        public void Dispose()
        {
        }

        private int IndexOf(string fieldName)
        {
            int index = Table.Schema.FindField(fieldName);
            if (index < 0)
            {
                throw new ArgumentException("The field " + fieldName + " does not exist in " + Table.GetName() + ".");
            }
            return index;
        }
    }

    public class Feature : Row
    {
        internal Feature(FeatureClass featureClass, object[] values, long objectId) : base(featureClass, values, objectId)
        {
        }

        public Geometry GetShape() => this[Table.Schema.ShapeField] as Geometry;

        public void SetShape(Geometry shape) => this[Table.Schema.ShapeField] = shape;

        public new FeatureClass GetTable() => (FeatureClass)Table;
    }

    /// <summary>The values for a row to be inserted; unset fields stay null.</summary>
    public class RowBuffer : IDisposable
    {
        internal RowBuffer(Table table)
        {
            Table = table;
            Values = new object[table.Schema.Fields.Count];
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = DBNull.Value;
            }
        }

        internal Table Table { get; }

        internal object[] Values { get; }

        public object this[string fieldName]
        {
            get => Values[IndexOf(fieldName)];
            set => Values[IndexOf(fieldName)] = value ?? DBNull.Value;
        }

        public object this[int fieldIndex]
        {
            get => Values[fieldIndex];
            set => Values[fieldIndex] = value ?? DBNull.Value;
        }

        /// <summary>
        /// Empty here as well, unlike the SDK's RowBuffer, whose disposal frees the native buffer
        /// it wraps.
        /// </summary>
        public void Dispose()
        {
        }

        private int IndexOf(string fieldName)
        {
            int index = Table.Schema.FindField(fieldName);
            if (index < 0)
            {
                throw new ArgumentException("The field " + fieldName + " does not exist in " + Table.GetName() + ".");
            }
            return index;
        }
    }
}
