/*
 * Lets the user pick a feature class asynchronously, with polygon, line and point flags, and
 * exposes the chosen path.
 */
using System.Threading.Tasks;
using ArcGIS.Core.Data;

namespace FogProModule.ImportExport.GIS
{
    internal interface IFeatureClassProvider
    {
        bool AllowPolygonal { get; set; }

        bool AllowLinear { get; set; }

        bool AllowPuntual { get; set; }

        Task<FeatureClass> GetFeatureClassFromUser();

        string FeatureClassPath { get; }
    }
}
