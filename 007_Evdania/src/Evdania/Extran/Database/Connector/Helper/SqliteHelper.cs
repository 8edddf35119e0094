using Microsoft.Data.Sqlite;

namespace Evdania.Extran.Database.Connector.Helper
{
    /// <summary>Small helpers for the SQLite model database.</summary>
    public static class SqliteHelper
    {
        /// <summary>Opens the file (created if missing) without connection pooling, so it is released on Dispose.</summary>
        public static SqliteConnection Open(string path)
        {
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>An identifier in double quotes (table names may hold characters such as $).</summary>
        public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>Runs a statement without parameters (table definitions).</summary>
        public static void Execute(SqliteConnection connection, SqliteTransaction transaction, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
