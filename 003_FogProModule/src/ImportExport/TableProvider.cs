/*
 * Base class for table providers. Subclasses supply GetTable and ContainsTable, and this class
 * builds on them to collect every table that backs a business entity type.
 * GetAdaptedTableForReading defaults to the plain table and ignores the entity type.
 */
using FogProModule.Gdb.TemplateGeneratation;
using FogProModule.ProxyInterfaces;
using Evdania.Business.Framework;
using Evdania.Extran.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.ImportExport
{
    internal abstract class TableProvider : ITableProvider
    {
        public abstract ITable GetTable(string tableName);

        public abstract bool ContainsTable(string tableName);

        public virtual ITable GetAdaptedTableForReading(string tableName, Type type)
        {
            return GetTable(tableName);
        }

        public IDataset[] GetAllTableDatasets()
        {
            List<IDataset> allTablesInDatabase = new List<IDataset>();

            var assemblyAnalyzer = new AssemblyAnalyzer();
            List<Type> entityTypes = assemblyAnalyzer.GetTypeList();
            foreach (Type entityType in entityTypes)
            {
                // Only concrete BusinessEntity classes count. Their DBModelAttribute, looked up
                // without inheritance, gives the table name in Hinweis.
                if (entityType.IsClass && !entityType.IsAbstract && typeof(BusinessEntity).IsAssignableFrom(entityType))
                {
                    var dbModelAttribute = entityType.GetCustomAttributes(typeof(DBModelAttribute), false).FirstOrDefault() as DBModelAttribute;

                    if (dbModelAttribute != null)
                    {
                        string tableName = dbModelAttribute.Hinweis;

                        // Tables absent from the database are skipped, and two types sharing a
                        // Hinweis would open the same table twice.
                        if (ContainsTable(tableName))
                        {
                            var table = GetTable(tableName);
                            allTablesInDatabase.Add(table);
                        }
                    }
                }
            }

            return allTablesInDatabase.ToArray();
        }
    }
}
