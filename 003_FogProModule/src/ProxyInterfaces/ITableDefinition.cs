using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a database's table definition.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface ITableDefinition : IDisposable
    {
        /// <summary>
        /// Finds the field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// The index of the field.
        /// </returns>
        int FindField(string name);

        /// <summary>
        /// Determines whether the field with the specified name is contained within the dataset.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        /// <returns>
        /// <see langword="true"/> if the field exists within the dataset; otherwise, <see langword="false"/>.
        /// </returns>
        bool ContainsField(string name);

        /// <summary>
        /// Gets the editable field names.
        /// </summary>
        /// <returns>
        /// Names of the editable fields.
        /// </returns>
        HashSet<string> GetEditableFieldNames();

        /// <summary>
        /// Gets the names of all fields.
        /// </summary>
        /// <returns>
        /// Name of all fields.
        /// </returns>
        HashSet<string> GetFieldNames();

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <returns>
        /// The fields.
        /// </returns>
        List<IField> GetFields();

        /// <summary>
        /// Gets the name of the object identifier field.
        /// </summary>
        /// <returns>The name of the object identifier field.</returns>
        string GetObjectIDField();
    }
}
