/*
 * Runs the geoprocessing tool analysis.Clip, which cuts an input feature class by a clip feature
 * class into a new feature class in the given geodatabase. ClipAsync builds a private Clip tool
 * object from its arguments and awaits Execute on the shared generic base class. The subclass
 * supplies only the tool name and the ordered parameter list.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geoprocessing = ArcGIS.Desktop.Core.Geoprocessing.Geoprocessing;

namespace FogProModule.Common.GeoprocessingMethods
{
  internal static class AnalysisClip
  {
    /// <summary>
    /// p may be null and is handed to the tool unchanged.
    /// </summary>
    public static async Task<FeatureClass> ClipAsync(FeatureClass inputFeatureClass, FeatureClass clipFeatureClass,
      double? tolerance, Geodatabase outputGeodatabase, string outputFeatureClassName, 
      IFogProProgressor p = null)
    {
      var gpTool = new Clip(inputFeatureClass, clipFeatureClass, tolerance,
        outputGeodatabase, outputFeatureClassName,
        p);

      return await gpTool.Execute();
    }

    private class Clip : FogProGeoprocessingTool<FeatureClass>
    {
      private readonly FeatureClass _inputFeatureClass;
      private readonly FeatureClass _clipFeatureClass;
      private readonly double? _tolerance;

      public Clip(FeatureClass inputFeatureClass, FeatureClass clipFeatureClass, double? tolerance, 
        Geodatabase outputGeodatabase, string outputName, IFogProProgressor progressor = null) 
        : base(outputGeodatabase, outputName, progressor)
      {
        _inputFeatureClass = inputFeatureClass;
        _clipFeatureClass = clipFeatureClass;
        _tolerance = tolerance;
      }

      protected override IReadOnlyList<string> GetParameters()
      {
        // The tolerance is appended after the output path only when it has a value. When it is
        // null the array holds three values and the tool's optional fourth parameter is left out.
        return _tolerance.HasValue
          ? Geoprocessing.MakeValueArray(_inputFeatureClass, _clipFeatureClass,
            _outputPath, _tolerance)
          : Geoprocessing.MakeValueArray(_inputFeatureClass, _clipFeatureClass, 
            _outputPath);
      }

      protected override string ToolName => "analysis.Clip";
    }
  }
}
