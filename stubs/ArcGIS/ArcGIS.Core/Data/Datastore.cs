// Stands in for ArcGIS.Core.Data.Datastore and QueryDescription of the ArcGIS Pro SDK: a place that holds datasets.
using System;

namespace ArcGIS.Core.Data
{
    public abstract class Datastore : IDisposable
    {
        private bool _disposed;

        internal Datastore(SqliteStore store)
        {
            Store = store;
        }

        /// <summary>The SQLite file behind the datastore; null for a folder of files.</summary>
        internal SqliteStore Store { get; }

        /// <summary>Equal for all objects that opened the same database.</summary>
        public IntPtr Handle => new IntPtr(Store?.Id ?? GetHashCode());

        public abstract Uri GetPath();

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Store?.Release();
            }
        }
    }

    /// <summary>What <see cref="Database.OpenTable"/> opens: a table of the database or a query on it.</summary>
    public sealed class QueryDescription
    {
        internal QueryDescription(string name, string tableName, string query)
        {
            Name = name;
            TableName = tableName;
            Query = query;
        }

        public string Name { get; }

        /// <summary>The table read, or null for a query.</summary>
        internal string TableName { get; }

        public string Query { get; }
    }
}
