using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FogProModule.ProxyInterfaces;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for an edit operations.
    /// </summary>
    public interface IEditOperation
    {
        /// <summary>
        /// Gets or sets the name of the operation.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Callbacks the specified action once the edit operation has executed.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="datasets">The data sets.</param>
        void Callback(Action<IFogProEditContext> action, params IDataset[] datasets);

        /// <summary>
        /// Executes the edit operation immediately and synchronously.
        /// </summary>
        /// <returns>
        ///   <see langword="true"/> if the operation was successfully executed; otherwise, <see langword="false"/>.
        /// </returns>
        bool Execute();

        /// <summary>
        /// Executes the edit operation asynchronously.
        /// </summary>
        /// <returns>
        ///   <see langword="true"/> if the operation was successfully executed; otherwise, <see langword="false"/>.
        /// </returns>
        Task<bool> ExecuteAsync();

        /// <summary>
        /// Deletes the specified object identifiers.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="oids">The object identifiers.</param>
        void Delete(ITable table, IEnumerable<long> oids);

        /// <summary>
        /// Creates the specified table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="values">The values.</param>
        /// <returns>The table's object identifier.</returns>
        IObjectID Create(ITable table, Dictionary<string, object> values);

        /// <summary>
        /// Modifies the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="values">The values.</param>
        void Modify(IRow row, Dictionary<string, object> values);

        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }
    }
}
