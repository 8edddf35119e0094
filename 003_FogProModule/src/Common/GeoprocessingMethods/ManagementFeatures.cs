/*
 * Wraps two feature-reshaping tools, Multipart To Singlepart and Minimum Bounding Geometry, each
 * as a private FogProGeoprocessingTool subclass. The public async methods build the subclass and
 * await Execute, which runs the tool and returns the output opened from the target geodatabase.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ManagementFeatures
    {
        public static async Task<FeatureClass> MultipartToSinglepartAsync(FeatureClass featureClass, Geodatabase outputGeodatabase, string outputFeatureClassName, IFogProProgressor? p = null)
        {
            var tool = new MultipartToSinglepart(featureClass, outputGeodatabase, outputFeatureClassName, p);
            return await tool.Execute();
        }

        public static async Task<FeatureClass> MinimumBoundingGeometryAsync(FeatureClass featureClass, BoundingGeometryType geometryType, Geodatabase outputGeodatabase, string outputFeatureClassName, IFogProProgressor? p = null)
        {
            var tool = new MinimumBoundingGeometry(featureClass, geometryType, outputGeodatabase, outputFeatureClassName, p);
            return await tool.Execute();
        }

        private class MultipartToSinglepart : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _featureClass;

            public MultipartToSinglepart(FeatureClass featureClass, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _featureClass = featureClass;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                // Each multipart input feature becomes one output feature per part, written to the
                // output path.
                return Geoprocessing.MakeValueArray(_featureClass, _outputPath);
            }

            protected override string ToolName => "management.MultipartToSinglepart";
        }

        private class MinimumBoundingGeometry : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _featureClass;
            private readonly string _geometryType;
            /// <summary>
            /// ALL groups every input feature together, so the tool writes a single bounding
            /// geometry around the whole feature class.
            /// </summary>
            private const string _groupOption = "ALL";

            public MinimumBoundingGeometry(FeatureClass featureClass, BoundingGeometryType geometryType, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _featureClass = featureClass;
                // The enum member name is passed as text, so each member must spell a keyword that
                // the tool accepts.
                _geometryType = geometryType.ToString();
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                return Geoprocessing.MakeValueArray(_featureClass, _outputPath, _geometryType, _groupOption);
            }

            protected override string ToolName => "management.MinimumBoundingGeometry";
        }
    }
}
