/*
 * Buffers a feature class through the geoprocessing Buffer tool and returns the output opened from
 * the target geodatabase. The private Buffer subclass supplies only the tool name and parameters,
 * and the base class runs the tool and opens the result.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class AnalysisProximity
    {
        public static async Task<FeatureClass> GetBufferAsync(FeatureClass inputFeatureClass, double bufferDistance, Geodatabase outputGeodatabase, string outputFeatureClassName, IFogProProgressor? p = null)
        {
            var tool = new Buffer(inputFeatureClass, bufferDistance, outputGeodatabase, outputFeatureClassName, p);
            return await tool.Execute();
        }

        private class Buffer : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _inputFeatureClass;
            private readonly double _bufferDistance;

            public Buffer(FeatureClass inputFeatureClass, double bufferDistance, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _inputFeatureClass = inputFeatureClass;
                _bufferDistance = bufferDistance;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                // FULL buffers both sides of lines, ROUND gives rounded line ends, and ALL
                // dissolves every buffer into a single output feature, so overlapping buffers
                // merge.
                return Geoprocessing.MakeValueArray(_inputFeatureClass, _outputPath, _bufferDistance, "FULL", "ROUND", "ALL");
            }

            protected override string ToolName => "analysis.Buffer";
        }
    }
}
