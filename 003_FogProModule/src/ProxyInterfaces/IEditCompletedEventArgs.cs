using System.Collections.Generic;
using ArcGIS.Desktop.Editing.Events;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for event args provided on "edit complete" events.
    /// </summary>
    public interface IEditCompletedEventArgs
    {
        /// <summary>
        /// Gets the completed type.
        /// </summary>
        EditCompletedType CompletedType { get; }

        /// <summary>
        /// Gets the creates.
        /// </summary>
        Dictionary<ITable, List<long>> Creates { get; }

        /// <summary>
        /// Gets the deletes.
        /// </summary>
        Dictionary<ITable, List<long>> Deletes { get; }

        /// <summary>
        /// Gets the modifies.
        /// </summary>
        Dictionary<ITable, List<long>> Modifies { get; }
    }
}
