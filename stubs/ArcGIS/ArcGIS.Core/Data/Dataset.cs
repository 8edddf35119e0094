// Stands in for ArcGIS.Core.Data.Dataset and Join of the ArcGIS Pro SDK: a named item of a datastore.
using System;

namespace ArcGIS.Core.Data
{
    public abstract class Dataset : IDisposable
    {
        internal Dataset(Datastore datastore, string name)
        {
            Datastore = datastore;
            Name = name;
            // The dataset stays usable after its datastore is disposed, as in the host.
            datastore?.Store?.Retain();
        }

        private bool _disposed;

        internal Datastore Datastore { get; }

        internal string Name { get; }

        public string GetName() => Name;

        /// <summary>The datastore's path with the dataset's name appended.</summary>
        public virtual Uri GetPath() => new Uri(System.IO.Path.Combine(Datastore.GetPath().LocalPath, Name));

        public Datastore GetDatastore() => Datastore;

        public virtual void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Datastore?.Store?.Release();
            }
        }
    }

    /// <summary>A join of two tables; the stand-in's tables are never joined.</summary>
    public sealed class Join : IDisposable
    {
        private readonly Table _originTable;

        internal Join(Table originTable)
        {
            _originTable = originTable;
        }

        public Table GetOriginTable() => _originTable;

        public void Dispose()
        {
        }
    }
}
