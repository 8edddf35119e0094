// Stand-in for the result databases of the maker's HE-ViewerSrv: open SQLite result files, their result types, their SQL queries and table tree.
using System.Globalization;
using Evdania.ViewerSrv.Proto;
using Microsoft.Data.Sqlite;

namespace HeViewerSrvStub
{
    /// <summary>
    /// The open result databases. A result database is one SQLite file, opened read-only; the
    /// result types it holds (e.g. EXTRAN, HYSTEM) are the rows of its table ResultTypes (column
    /// Name). Databases are known by the path as the client sent it.
    /// </summary>
    public sealed class ResultDatabases : IDisposable
    {
        private const string ResultTypesTable = "ResultTypes";

        private sealed record OpenDatabase(string Path, SqliteConnection Connection, List<string> ResultTypes);

        // One connection per database; requests come in parallel, so every use takes the lock.
        private readonly object _lock = new();
        private readonly List<OpenDatabase> _open = new();
        private string _activeDatabase = "";
        private string _activeResultType = "";

        public OpenDbReply Open(string path)
        {
            lock (_lock)
            {
                var db = Find(path);
                if (db == null)
                {
                    var connection = new SqliteConnection(new SqliteConnectionStringBuilder
                    {
                        DataSource = path,
                        Mode = SqliteOpenMode.ReadOnly,
                        Pooling = false
                    }.ToString());
                    try
                    {
                        connection.Open();
                        db = new OpenDatabase(path, connection, ReadResultTypes(connection));
                    }
                    catch (Exception e)
                    {
                        connection.Dispose();
                        return new OpenDbReply { Message = $"Datenbank {path} kann nicht geöffnet werden: {e.Message}" };
                    }
                    _open.Add(db);
                }
                var reply = new OpenDbReply { Message = $"Datenbank {path} geöffnet." };
                reply.ResultTypes.AddRange(db.ResultTypes);
                return reply;
            }
        }

        public StandardReply Close(string path)
        {
            lock (_lock)
            {
                var db = Find(path);
                if (db == null) return NotOpen(path);
                db.Connection.Dispose();
                _open.Remove(db);
                if (_activeDatabase == path)
                {
                    _activeDatabase = "";
                    _activeResultType = "";
                }
                return new StandardReply { Success = true, Message = $"Datenbank {path} geschlossen." };
            }
        }

        public StandardReply SetActive(string path, string resultType)
        {
            lock (_lock)
            {
                if (Find(path) == null) return NotOpen(path);
                _activeDatabase = path;
                _activeResultType = resultType;
                return new StandardReply { Success = true, Message = $"Aktiv: {path} ({resultType})" };
            }
        }

        public OpenDatabasesInfoReply Info()
        {
            lock (_lock)
            {
                var reply = new OpenDatabasesInfoReply
                {
                    Message = $"{_open.Count} Datenbank(en) geöffnet.",
                    ActiveDatabase = _activeDatabase,
                    ActiveResultType = _activeResultType
                };
                foreach (var db in _open)
                {
                    var info = new OpenDatabaseInfo { Datenbank = db.Path };
                    info.ResultTypes.AddRange(db.ResultTypes);
                    reply.DatabaseInfos.Add(info);
                }
                return reply;
            }
        }

        /// <summary>
        /// Runs the query on the open database. Column types come from the declared column types
        /// (SQLite affinity rules, and BOOL for booleans), or, for expressions, from the values
        /// stored; a null cell is a value with nothing set.
        /// </summary>
        public TableDataResponse Query(string path, string sql)
        {
            lock (_lock)
            {
                var db = Find(path);
                if (db == null)
                {
                    return new TableDataResponse { Status = new ResponseStatus { Message = NotOpen(path).Message } };
                }
                try
                {
                    using var command = db.Connection.CreateCommand();
                    command.CommandText = sql;
                    using var reader = command.ExecuteReader();

                    var declaredTypes = new string[reader.FieldCount];
                    var schema = reader.GetSchemaTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        declaredTypes[i] = DeclaredType(db.Connection, schema.Rows[i]);
                    }
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }

                    var response = new TableDataResponse { Status = new ResponseStatus { Success = true, Message = $"{rows.Count} Zeile(n)" } };
                    var types = new DataType[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        types[i] = ColumnType(declaredTypes[i], rows.Select(r => r[i]));
                        response.ColumnMetadata.Add(new ColumnMetadata { Name = reader.GetName(i), Type = types[i] });
                    }
                    foreach (var values in rows)
                    {
                        var row = new Row();
                        for (int i = 0; i < values.Length; i++)
                        {
                            row.Values.Add(ToValue(values[i], types[i]));
                        }
                        response.Rows.Add(row);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    return new TableDataResponse { Status = new ResponseStatus { Message = e.Message } };
                }
            }
        }

        /// <summary>
        /// The database as the main node, with a node for each of its tables and views, whose
        /// tooltip lists the columns.
        /// </summary>
        public TreeViewStructureReply Tree(string path, string resultType)
        {
            lock (_lock)
            {
                var reply = new TreeViewStructureReply { Datenbank = path, ResultType = resultType };
                var db = Find(path);
                if (db == null)
                {
                    reply.Message = NotOpen(path).Message;
                    return reply;
                }
                var mainNode = new TreeNode { Name = path, DisplayName = System.IO.Path.GetFileName(path), Tooltip = path };
                foreach (var table in Strings(db.Connection, "SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' AND name <> @name ORDER BY name", ResultTypesTable))
                {
                    var columns = Strings(db.Connection, "SELECT name FROM pragma_table_info(@name)", table);
                    mainNode.Nodes.Add(new TreeNode { Name = table, DisplayName = table, Tooltip = string.Join(", ", columns) });
                }
                reply.MainNode = mainNode;
                reply.Message = $"{mainNode.Nodes.Count} Tabelle(n)";
                return reply;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var db in _open) db.Connection.Dispose();
                _open.Clear();
            }
        }

        private OpenDatabase Find(string path) => _open.FirstOrDefault(d => d.Path == path);

        private static StandardReply NotOpen(string path) => new() { Message = $"Datenbank {path} ist nicht geöffnet." };

        private static List<string> ReadResultTypes(SqliteConnection connection)
        {
            if (Strings(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @name", ResultTypesTable).Count == 0)
                return new List<string>();
            return Strings(connection, $"SELECT Name FROM {ResultTypesTable}", null);
        }

        private static List<string> Strings(SqliteConnection connection, string sql, string name)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            if (name != null) command.Parameters.AddWithValue("@name", name);
            using var reader = command.ExecuteReader();
            var result = new List<string>();
            while (reader.Read()) result.Add(reader.GetString(0));
            return result;
        }

        /// <summary>
        /// The declared type of the table column a result column reads; empty for an expression or a
        /// column declared without a type (SQLite only knows the types of their values, row by row).
        /// </summary>
        private static string DeclaredType(SqliteConnection connection, System.Data.DataRow column)
        {
            if (column["BaseTableName"] is not string table) return "";
            SQLitePCL.raw.sqlite3_table_column_metadata(connection.Handle, column["BaseCatalogName"] as string, table,
                (string)column["BaseColumnName"], out string type, out _, out _, out _, out _);
            return type ?? "";
        }

        private static DataType ColumnType(string declaredType, IEnumerable<object> values)
        {
            string type = declaredType.ToUpperInvariant();
            if (type.Contains("BOOL")) return DataType.Boolean;
            if (type.Contains("INT")) return DataType.Integer;
            if (type.Contains("CHAR") || type.Contains("CLOB") || type.Contains("TEXT")) return DataType.String;
            if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")) return DataType.Double;

            var stored = values.Where(v => v is not DBNull).Select(v => v.GetType()).Distinct().ToList();
            if (stored.Count == 0) return DataType.Unknown;
            if (stored.All(t => t == typeof(long))) return DataType.Integer;
            if (stored.All(t => t == typeof(long) || t == typeof(double))) return DataType.Double;
            return DataType.String;
        }

        private static Value ToValue(object value, DataType type)
        {
            if (value is DBNull) return new Value();
            return type switch
            {
                DataType.Integer => new Value { IntValue = Convert.ToInt64(value, CultureInfo.InvariantCulture) },
                DataType.Double => new Value { DoubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture) },
                DataType.Boolean => new Value { BoolValue = Convert.ToBoolean(value, CultureInfo.InvariantCulture) },
                _ => new Value { StringValue = value is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture) }
            };
        }
    }
}
