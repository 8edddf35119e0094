/*
 * Runs the geoprocessing tool analysis.Select, which copies the features of an input feature class
 * that match a where clause into a new feature class in the given geodatabase. SelectAsync wraps
 * the arguments in a private tool object and awaits Execute on the shared generic base class.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geoprocessing = ArcGIS.Desktop.Core.Geoprocessing.Geoprocessing;

namespace FogProModule.Common.GeoprocessingMethods
{
  internal static class AnalysisSelect
  {
    public static async Task<FeatureClass> SelectAsync(FeatureClass inputFeatureClass, 
      string whereCondition, Geodatabase outputGeodatabase, string outputFeatureClassName,
      IFogProProgressor p = null)
    {
      var gpTool = new Select(inputFeatureClass, whereCondition, 
        outputGeodatabase, outputFeatureClassName, p);

      return await gpTool.Execute();
    }

    private class Select : FogProGeoprocessingTool<FeatureClass>
    {
      private readonly FeatureClass _inputFeatureClass;
      private readonly string _whereCondition;


      public Select(FeatureClass inputFeatureClass, string whereCondition, 
        Geodatabase outputGeodatabase, string outputName, IFogProProgressor progressor = null) 
        : base(outputGeodatabase, outputName, progressor)
      {
        _inputFeatureClass = inputFeatureClass;
        _whereCondition = whereCondition;
      }

      protected override IReadOnlyList<string> GetParameters()
      {
        // Values follow the order the tool takes: input, then the base class's output path, then
        // the where clause, which is passed as given.
        return Geoprocessing.MakeValueArray(_inputFeatureClass,
          _outputPath, _whereCondition);
      }

      protected override string ToolName => "analysis.Select";
    }
  }
}
