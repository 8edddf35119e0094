using System.Collections.Generic;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core.Geoprocessing;

namespace FogProModule.Gdb
{
    internal class GdbHelper
    {

        /// <summary>
        /// Erstellt eine neue File-Geodatabase und gibt das Ergebnis des Geoprocessing-Werkzeugs zurück.
        /// </summary>
        /// <param name="parentDirectory">Ordner, in der die Geodatenbank erstellt werden soll.</param>
        /// <param name="geodatabaseName">Gewünschter Name der Geodatenbank</param>
        /// <returns></returns>
        public static async Task<IGPResult> CreateNewGeodatabase(string parentDirectory, string geodatabaseName, string fGdbVersion = "Current")
        {
            // Argument order follows CreateFileGDB: output folder, database name, then the
            // version, which is "Current" by default.
            IReadOnlyList<string> args = Geoprocessing.MakeValueArray(parentDirectory, geodatabaseName, fGdbVersion);
            // No cancellation token is passed, and the progress callback ignores every event.
            IGPResult gpResult = 
                await Geoprocessing.ExecuteToolAsync(
                    "management.CreateFileGDB", 
                    args, 
                    null, 
                    null,
                    (eventName, o) => { },
                    GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);
            // A failed tool run is returned in the result and not thrown, so callers must check
            // IGPResult.IsFailed.
            return gpResult;
        }
    }
}
