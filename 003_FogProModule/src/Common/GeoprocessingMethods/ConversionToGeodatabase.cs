/*
 * Copies a feature class into a geodatabase through the Export Features tool, optionally filtered
 * by a where clause. The private Export subclass builds the parameters, and the base class runs
 * the tool and opens the new feature class by name.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ConversionToGeodatabase
    {
        public static async Task<FeatureClass> ExportFeatures(FeatureClass featureClass, Geodatabase outputGeodatabase, string outputFeatureClassName, string? whereClause, IFogProProgressor? p = null)
        {
            var tool = new Export(featureClass, whereClause, outputGeodatabase, outputFeatureClassName, p);
            return await tool.Execute();
        }

        private class Export : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _featureClass;
            private readonly string? _whereClause;

            public Export(FeatureClass featureClass, string? whereClause, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _featureClass = featureClass;
                _whereClause = whereClause;
            }

            protected override string ToolName => "conversion.ExportFeatures";

            protected override IReadOnlyList<string> GetParameters()
            {
                // A null clause omits the third parameter, so every feature is exported. A
                // non-null clause, even an empty one, is passed through unchanged.
                if (_whereClause != null)
                {
                    return Geoprocessing.MakeValueArray(_featureClass, _outputPath, _whereClause);
                }
                else
                {
                    return Geoprocessing.MakeValueArray(_featureClass, _outputPath);
                }
            }
        }
    }
}
