/*
 * Serves the tables of one SQLite database through TableProvider. The connection is opened and the
 * table names are cached in the constructor, and Dispose closes the database. GetTable opens a
 * table directly. GetAdaptedTableForReading opens a query table whose SELECT names every field
 * explicitly, wraps columns matching DateTime properties of the target type in datetime(), and for
 * bauwerk replaces Geometry with Geometry2. ContainsTable answers from the cached names, not from
 * a fresh lookup.
 */
using System.Linq;
using System.Text;
using FogProModule.ProxyInterfaces;
using FogProModule.Proxies;
using ArcGIS.Core.Data;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FogProModule.ImportExport.HystemExtranModelDatabase;

internal class SqliteTableProvider : TableProvider, IDisposable
{
    private readonly IDatabase _database;
    /// <summary>
    /// Read once at construction; tables added later are not seen by ContainsTable.
    /// </summary>
    private readonly HashSet<string> _tableNames;

    public SqliteTableProvider(string databasePath)
    {
        SQLiteConnectionPath connectionPath = new(new Uri(databasePath));
        _database = new DatabaseProxy(connectionPath);

        _tableNames = _database.GetTableNames();
    }

    public override ITable GetTable(string tableName)
    {
        // main is SQLite's default schema name.
        QueryDescription queryDescription = _database.GetQueryDescription($"main.{tableName}");
        return _database.OpenTable(queryDescription);
    }

    public override ITable GetAdaptedTableForReading(string tableName, Type type)
    {
        // Property names of type DateTime or DateTime?, matched to field names by exact,
        // case-sensitive string comparison.
        HashSet<string> dateTimeFields = GetDateTimeFields(type);

        String tableQuery = GetQuery(tableName, dateTimeFields);

        // The query table is named query_table_ plus the table name, e.g. query_table_bauwerk.
        QueryDescription queryDescription = _database.GetQueryDescription(tableQuery, $"query_table_{tableName}");
        return _database.OpenTable(queryDescription);
    }

    public void Dispose()
    {
        _database.Dispose();
    }

    public override bool ContainsTable(string tableName)
    {
        // The lookup uses the "main."-prefixed name, so it matches only if GetTableNames returns
        // names in that form.
        tableName = GetPhysicalTableName(tableName);
        return _tableNames.Contains(tableName);
    }

    private string GetQuery(string tableName, HashSet<string> dateTimeFields)
    {
        string tablePath = $"main.{tableName}";

        QueryDescription queryDescription = _database.GetQueryDescription(tablePath);

        // Opened only to read the field list for building the query.
        ITable dbTable = _database.OpenTable(queryDescription);


        using (ITableDefinition tableDefinition = dbTable.GetDefinition())
        {
            var fieldNames = tableDefinition.GetFieldNames();

            // Only for bauwerk, and only when it has a Geometry field, does the query select
            // Geometry2 instead.
            if (tableName.ToLower() == "bauwerk" && fieldNames.Contains("Geometry"))
            {
                fieldNames.Remove("Geometry");
                fieldNames.Add("Geometry2");
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");

            bool isFirstField = true;

            foreach (var fieldName in fieldNames)

            {
                string fieldNameForQuery = fieldName;

                // e.g. a field Datum becomes "datetime(Datum) as Datum", keeping the original
                // column name.
                if (dateTimeFields.Contains(fieldName))
                {
                    // Cast to text to ensure correct format is preserved when loading into db
                    fieldNameForQuery = $"datetime({fieldName}) as {fieldName}";
                }

                // The first field gets no comma, e.g. fields A and B of table t give "SELECT A, B
                // FROM main.t".
                if (isFirstField)
                {
                    sb.Append($"{fieldNameForQuery}");
                    isFirstField = false;
                }
                else
                {
                    sb.Append($", {fieldNameForQuery}");
                }
            }

            sb.Append($" FROM {tablePath}");
            return sb.ToString();
        }
    }

    private HashSet<string> GetDateTimeFields(Type type)
    {
        return type
			.GetProperties()
			.Where(p => p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?))
			.Select(p => p.Name)
			.ToHashSet();
    }

    private string GetPhysicalTableName(string tableName)
    {
        return $"main.{tableName}";
    }
}
