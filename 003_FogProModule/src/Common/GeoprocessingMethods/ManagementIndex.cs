/*
 * Runs the Add Spatial Index geoprocessing tool on a feature class. If the tool fails, it writes
 * every error message to the log and then throws.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using Evdania.IO.Logger;

namespace FogProModule.Common.GeoprocessingMethods
{
    public static class ManagementIndex
    {
        
        /// <summary>
        /// Geoprocessing tool: Add Spatial Index
        /// </summary>
        public static async Task AddSpatialIndex(FeatureClass featureClass)
        {


            var parameters = Geoprocessing.MakeValueArray(featureClass);
            GPExecuteToolFlags executeFlags = GPExecuteToolFlags.None;

            // No cancellation token or progress callback is passed, so the awaited call runs until
            // the tool finishes.
            var result = await Geoprocessing.ExecuteToolAsync("management.AddSpatialIndex", parameters, null, CancellationToken.None, null, executeFlags);

            if (result.IsFailed)
            {
                foreach (IGPMessage message in result.ErrorMessages)
                {
                    Log.Message($"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }
                // The exception text is generic; the error codes and texts are only in the log
                // written above.
                throw new Exception("Add spatial index failed");
            }


        }
    }
}
