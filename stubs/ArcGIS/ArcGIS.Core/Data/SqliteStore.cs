// Stands in for the host's native storage layer: one shared SQLite connection per database file, with the geodatabase's own catalog tables.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ArcGIS.Core.Data
{
    /// <summary>
    /// One open SQLite file, shared by every object that opened the same path. A geodatabase
    /// keeps its catalog in GDB_Items and GDB_Fields.
    /// </summary>
    internal sealed class SqliteStore
    {
        private static readonly Dictionary<string, SqliteStore> OpenStores = new Dictionary<string, SqliteStore>(StringComparer.OrdinalIgnoreCase);
        private static int _nextId;

        private int _references;

        /// <summary>Counts the schema changes, so that tables opened before a change read their fields again.</summary>
        internal int SchemaVersion { get; set; }

        private SqliteStore(string filePath)
        {
            FilePath = filePath;
            Id = ++_nextId;
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Pooling = false,
            }.ToString());
            Connection.Open();
        }

        public string FilePath { get; }

        /// <summary>Same file, same id: what the host's handles compare.</summary>
        public int Id { get; }

        public SqliteConnection Connection { get; }

        public object Sync { get; } = new object();

        /// <summary>Opens the file (or joins its open store); a file that is not there fails unless <paramref name="create"/>.</summary>
        public static SqliteStore Open(string filePath, bool create)
        {
            filePath = Path.GetFullPath(filePath);
            lock (OpenStores)
            {
                // A store whose file was deleted is left to its holders; the path gets a new one.
                if (!OpenStores.TryGetValue(filePath, out var store) || !File.Exists(filePath))
                {
                    if (!create && !File.Exists(filePath))
                    {
                        throw new Exceptions.GeodatabaseException("The database " + filePath + " does not exist.");
                    }
                    store = new SqliteStore(filePath);
                    OpenStores[filePath] = store;
                }
                store._references++;
                return store;
            }
        }

        /// <summary>Closes the file's connection at once, for a database that is being deleted.</summary>
        public static void Close(string filePath)
        {
            filePath = Path.GetFullPath(filePath);
            lock (OpenStores)
            {
                if (OpenStores.TryGetValue(filePath, out var store))
                {
                    OpenStores.Remove(filePath);
                    store._references = 0;
                    store.Connection.Dispose();
                }
            }
        }

        /// <summary>One more holder of the open store (a dataset keeps its database open, as the host's do).</summary>
        public void Retain()
        {
            lock (OpenStores)
            {
                _references++;
            }
        }

        public void Release()
        {
            lock (OpenStores)
            {
                if (--_references > 0)
                {
                    return;
                }
                if (OpenStores.TryGetValue(FilePath, out var open) && open == this)
                {
                    OpenStores.Remove(FilePath);
                }
                Connection.Dispose();
            }
        }

        /// <summary>The open transaction, if any; every command joins it.</summary>
        public SqliteTransaction Transaction { get; private set; }

        private int _transactionDepth;

        /// <summary>Opens a transaction, or joins the open one.</summary>
        public void Begin()
        {
            lock (Sync)
            {
                if (_transactionDepth++ == 0)
                {
                    Transaction = Connection.BeginTransaction();
                }
            }
        }

        /// <summary>Ends a <see cref="Begin"/>; the outermost one commits (or rolls back).</summary>
        public void End(bool commit)
        {
            lock (Sync)
            {
                if (_transactionDepth == 0)
                {
                    return;
                }
                if (!commit)
                {
                    _failed = true;
                }
                if (--_transactionDepth == 0)
                {
                    if (_failed)
                    {
                        Transaction.Rollback();
                    }
                    else
                    {
                        Transaction.Commit();
                    }
                    Transaction.Dispose();
                    Transaction = null;
                    _failed = false;
                }
            }
        }

        private bool _failed;

        /// <summary>Runs the work in one transaction (joining an outer one if open); rolls back on an exception.</summary>
        public void InTransaction(Action work)
        {
            Begin();
            bool done = false;
            try
            {
                work();
                done = true;
            }
            finally
            {
                End(done);
            }
        }

        public SqliteCommand Command(string sql, params (string Name, object Value)[] parameters)
        {
            var command = Connection.CreateCommand();
            command.Transaction = Transaction;
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return command;
        }

        public int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            lock (Sync)
            {
                using var command = Command(sql, parameters);
                return command.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql, params (string Name, object Value)[] parameters)
        {
            lock (Sync)
            {
                using var command = Command(sql, parameters);
                return command.ExecuteScalar();
            }
        }

        /// <summary>Reads all rows of a query as arrays of raw values, with the column names and declared types.</summary>
        public List<object[]> Query(string sql, out string[] columns, out string[] declaredTypes, params (string Name, object Value)[] parameters)
        {
            lock (Sync)
            {
                using var command = Command(sql, parameters);
                using var reader = command.ExecuteReader();
                columns = new string[reader.FieldCount];
                declaredTypes = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns[i] = reader.GetName(i);
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                    if (rows.Count == 1)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            declaredTypes[i] = reader.GetDataTypeName(i);
                        }
                    }
                }
                if (rows.Count == 0)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        try
                        {
                            declaredTypes[i] = reader.GetDataTypeName(i);
                        }
                        catch (InvalidOperationException)
                        {
                            declaredTypes[i] = string.Empty;
                        }
                    }
                }
                return rows;
            }
        }

        public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>Creates the geodatabase catalog tables if they are missing.</summary>
        public void EnsureCatalog()
        {
            Execute("CREATE TABLE IF NOT EXISTS GDB_Items (Name TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, Kind TEXT NOT NULL, " +
                "ShapeType INTEGER, Wkid INTEGER, Wkt TEXT, HasZ INTEGER, HasM INTEGER)");
            Execute("CREATE TABLE IF NOT EXISTS GDB_Fields (TableName TEXT NOT NULL COLLATE NOCASE, Position INTEGER NOT NULL, " +
                "Name TEXT NOT NULL, AliasName TEXT, FieldType INTEGER NOT NULL, Length INTEGER, IsNullable INTEGER, " +
                "PRIMARY KEY (TableName, Position))");
        }
    }
}
