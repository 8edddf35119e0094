using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.Utils;

namespace FogProModule.Common.GeoprocessingMethods;

/// <summary>
/// Executes the tool
/// "Generate Open Channel Hydraulic Model 1D Area" in the toolset
/// "Generate Open Channel Hydraulic Model Areas [rdh2d_flood]"
/// </summary>
class Generate1DAreaForOpenChannelHydraulicModel
{
  /// <summary>
  /// Throws if the tool fails. On success the first four return values are read by position, and
  /// their order must match the order the tool produces them.
  /// </summary>
  public static async Task<(FeatureClass channelAlignment, FeatureClass lateralRouting, Table relationshipTable,
    FeatureClass sectionAlignment)> ExecuteAsync(
    FeatureClass fmLine, string workspace)
  {
    var gpTool = new GenerateInner(fmLine, workspace);
    var outputs = await gpTool.Execute();
    if (GeoprocessingUtils.Failed(outputs))
    {
      throw new Exception("Execution of tool rdh2d.GenerateOpenChannelHydraulicModel1DArea2 was not successful.");
    }

    var result = outputs.ReturnValue;
    var channelAlignment = (FeatureClass)result.ElementAt(0).Value;
    var lateralRouting = (FeatureClass)result.ElementAt(1).Value;
    var relationshipTable = (Table)result.ElementAt(2).Value;
    var sectionAlignment = (FeatureClass)result.ElementAt(3).Value;
    return (channelAlignment, lateralRouting, relationshipTable, sectionAlignment);
  }

  /// <summary>
  /// Generates a set of data layers for 1d modeling and used by the Open Channel Hydraulic Model.
  /// </summary>
  private class GenerateInner : FogProGeoprocessingTool<IGPResult>
  {
    private readonly FeatureClass _fmLine;
    private readonly string _outputGeodatabase;
    private readonly string _outputName;

    public GenerateInner(FeatureClass fmLine, string outputGeodatabase) : base(outputGeodatabase)
    {
      _fmLine = fmLine;
      _outputGeodatabase = outputGeodatabase;

      // The output name is fixed, so repeated runs into the same geodatabase use the same names.
      _outputName = "RDH2D_Flood_Structure_Data1D";
    }

    protected override string ToolName => "rdh2d.GenerateOpenChannelHydraulicModel1DArea2";
    protected override IReadOnlyList<string> GetParameters()
    {
      // Only the geodatabase, the output name and the line feature class are passed to the tool.
      var result =
        Geoprocessing.MakeValueArray(_outputGeodatabase, _outputName, _fmLine);

      return result;
    }
  }
}
