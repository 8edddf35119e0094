using ArcGIS.Desktop.Editing.Events;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for event args where a row was changed.
    /// </summary>
    public interface IRowChangedEventArgs
    {
        /// <summary>
        /// Gets the row.
        /// </summary>
        IRow Row { get; }
    }
}
