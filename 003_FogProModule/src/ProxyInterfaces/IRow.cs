using System;
using System.Collections.Generic;
using ArcGIS.Desktop.Editing;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for an entry within the database's table.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IRow : IRowValueAccess, IDisposable
    {
        /// <summary>
        /// Stores the row's values into the corresponding table.
        /// </summary>
        void Store();

        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <returns>The object identifier.</returns>
        long GetObjectID();

        /// <summary>
        /// Invalidates all data from the row.
        /// </summary>
        /// <param name="context">Edit context.</param>
        void InvalidateFromEditContext(EditOperation.IEditContext context);

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <returns>
        /// The fields of the row.
        /// </returns>
        List<IField> GetFields();

        /// <summary>
        /// Gets the <see cref="ITable"/> of the row.
        /// </summary>
        /// <returns>The corresponding table.</returns>
        ITable GetTable();
    }
}
