/*
 * Serves tables from one geodatabase and translates logical table names to physical ones before
 * each lookup. Table names are read once at construction and cached, so ContainsTable answers from
 * that snapshot, while GetTable opens the dataset from the geodatabase on every call.
 */
using FogProModule.ProxyInterfaces;
using System;
using System.Collections.Generic;

namespace FogProModule.ImportExport
{
    internal class GeodatabaseTableProvider : TableProvider
    {
        private readonly IGeodatabase _geodatabase;

        private readonly HashSet<string> _tableNames;

        public GeodatabaseTableProvider(IGeodatabase geodatabase)
        {
            _geodatabase = geodatabase;

            // This is a snapshot: tables added to the geodatabase afterwards are not reported by
            // ContainsTable.
            _tableNames = geodatabase.GetTableNames();
        }

        public override ITable GetTable(string tableName)
        {
            tableName = GetPhysicalTableName(tableName);

            return _geodatabase.OpenDataset(tableName);
        }

        public override bool ContainsTable(string tableName)
        {
            tableName = GetPhysicalTableName(tableName);

            return _tableNames.Contains(tableName);
        }

        private string GetPhysicalTableName(string tableName)
        {
            // Logical names may use '$' as a schema separator; the physical table name uses '_'
            // instead, so "EVDANIA$VARIABLEN" is looked up as "EVDANIA_VARIABLEN".
            if (tableName.Contains('$'))
            {
                tableName = tableName.Replace('$', '_');
            }

            return tableName;
        }

    }
}
