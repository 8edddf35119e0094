// Stands in for the connection paths of the ArcGIS Pro SDK (FileGeodatabaseConnectionPath, SQLiteConnectionPath, FileSystemConnectionPath).
using System;

namespace ArcGIS.Core.Data
{
    /// <summary>A file geodatabase: a ".gdb" folder (here holding one SQLite file).</summary>
    public sealed class FileGeodatabaseConnectionPath
    {
        public FileGeodatabaseConnectionPath(Uri path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public Uri Path { get; }
    }

    /// <summary>A plain SQLite database file.</summary>
    public sealed class SQLiteConnectionPath
    {
        public SQLiteConnectionPath(Uri path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public Uri Path { get; }
    }

    /// <summary>A folder of files of one kind.</summary>
    public sealed class FileSystemConnectionPath
    {
        public FileSystemConnectionPath(Uri path, FileSystemDatastoreType type)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Type = type;
        }

        public Uri Path { get; }

        public FileSystemDatastoreType Type { get; }
    }
}
