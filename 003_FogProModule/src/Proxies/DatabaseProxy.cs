/*
 * Wraps a SQLite database opened from a connection path behind the IDatabase interface. Query and
 * table calls pass straight through, and tables come back as proxies instead of the platform's own
 * types. The wrapped database lives as long as this object and is released in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class DatabaseProxy : IDatabase
{
    private readonly Database _database;

    public DatabaseProxy(SQLiteConnectionPath sqliteConnectionPath)
    {
        _database = new Database(sqliteConnectionPath);
    }

    public QueryDescription GetQueryDescription(string tableName)
    {
        return _database.GetQueryDescription(tableName);
    }

    public QueryDescription GetQueryDescription(string queryStatement, string queryLayerName)
    {
        return _database.GetQueryDescription(queryStatement, queryLayerName);
    }

    public ITable OpenTable(QueryDescription queryDescription)
    {
        var innerTable = _database.OpenTable(queryDescription);
        // A FeatureClass is also a Table, so the subtype is tested first to hand back the richer
        // FeatureClassProxy.
        return innerTable is FeatureClass fc ? new FeatureClassProxy(fc) : new TableProxy(innerTable);
    }

    public bool ContainsTable(string tableName)
    {
        return _database.GetTableNames().Contains(tableName);
    }

    public HashSet<string> GetTableNames()
    {
        return _database.GetTableNames().ToHashSet();
    }

    public void Dispose()
    {
        _database.Dispose();
    }
}
