using System;
using System.Collections.Generic;
using System.IO;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a File Geodatabase.
    /// </summary>
    /// <seealso cref="IDatabase" />
    public interface IGeodatabase : IDisposable
    {
        /// <summary>
        /// Opens the specified dataset.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The opened dataset.</returns>
        ITable OpenDataset(string name);

        /// <summary>
        /// Determines whether a name of a table is contained within the database.
        /// </summary>
        /// <param name="name">Name of the table.</param>
        /// <returns>
        ///   <see langword="true"/> if the table exists; otherwise, <see langword="false"/>.
        /// </returns>
        bool ContainsTable(string name);

        /// <summary>
        /// Gets all the table names within the database.
        /// </summary>
        /// <returns>The names of the tables.</returns>
        HashSet<string> GetTableNames();

        /// <summary>
        /// Gets the path to the file within the file system.
        /// </summary>
        /// <returns>The file path.</returns>
        Uri GetPath();
    }
}
