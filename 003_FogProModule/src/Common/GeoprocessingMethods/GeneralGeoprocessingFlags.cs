/*
 * Holds the execution flags that every tool call in this namespace uses by default, currently
 * None.
 */
using ArcGIS.Desktop.Core.Geoprocessing;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class GeneralGeoprocessingFlags
    {
        private static GPExecuteToolFlags _executeToolFlags = GPExecuteToolFlags.None;

        public static GPExecuteToolFlags Default => _executeToolFlags;
    }
}
