using System;
using ArcGIS.Core.Geometry;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for event args provided on "edit completing" events.
    /// </summary>
    public interface IEditCompletingEventArgs
    {
        /// <summary>
        /// Gets the edit operation.
        /// </summary>
        IEditOperation Operation { get; }

        /// <summary>
        /// Identifier of this edit, so completing and started events can be matched.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Cancel the edit with no explicit error message.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Only a single error message will be reported even when cancel edit is called by multiple event handlers. A default error
        /// message will be reported when only a boolean cancel is specified.
        /// </para>
        /// </remarks>
        void CancelEdit();

        /// <summary>
        /// Cancel the edit with the specified error message.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Only a single error message will be reported even when cancel edit is called by multiple event handlers. A default error
        /// message will be reported when only a boolean cancel is specified.
        /// </para>
        /// </remarks>
        /// <param name="message">The message.</param>
        void CancelEdit(string message);
    }
}
