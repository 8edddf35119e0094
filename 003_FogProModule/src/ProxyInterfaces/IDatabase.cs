using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a Database.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        /// <summary>
        /// Gets the query description for a query table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The query description.</returns>
        QueryDescription GetQueryDescription(string tableName);

        /// <summary>
        /// Gets the query description.
        /// </summary>
        /// <param name="queryStatement">The query statement.</param>
        /// <param name="queryLayerName">Name of the query layer.</param>
        /// <returns>The query description.</returns>
        QueryDescription GetQueryDescription(string queryStatement, string queryLayerName);

        /// <summary>
        /// Opens the specified table.
        /// </summary>
        /// <param name="queryDescription">Query description.</param>
        /// <returns>The table.</returns>
        ITable OpenTable(QueryDescription queryDescription);

        /// <summary>
        /// Determines whether a name of a table is contained within the database.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        ///   <see langword="true"/> if the table exists; otherwise, <see langword="false"/>.
        /// </returns>
        bool ContainsTable(string tableName);

        /// <summary>
        /// Gets all the table names within the database.
        /// </summary>
        /// <returns>The names of the tables.</returns>
        HashSet<string> GetTableNames();
    }
}
