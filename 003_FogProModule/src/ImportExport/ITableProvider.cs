using FogProModule.ProxyInterfaces;

namespace FogProModule.ImportExport
{
    /// <summary>
    /// Class to provide data for a data source.
    /// </summary>
    internal interface ITableProvider
    {
        /// <summary>
        /// Looks up a table of the data source by name.
        /// </summary>
        ITable GetTable(string tableName);

        /// <summary>
        /// Returns the table adapted so its rows can be read as the given type.
        /// </summary>
        ITable GetAdaptedTableForReading(string tableName, System.Type type);

        bool ContainsTable(string tableName);

        /// <summary>
        /// Returns every table dataset the provider can reach.
        /// </summary>
        IDataset[] GetAllTableDatasets();
    }
}
