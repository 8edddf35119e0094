using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for event args provided on an "edit started" event.
    /// </summary>
    public interface IEditStartedEventArgs
    {
        /// <summary>
        /// Gets the edit operation.
        /// </summary>
        IEditOperation Operation { get; }

        /// <summary>
        /// Identifier of this edit, for matching with the later events of the same edit.
        /// </summary>
        Guid Guid { get; }
    }
}
