/*
 * Runs the geoprocessing tool rdh2d.GenerateOpenChannelHydraulicModel2DArea2 on a flow path,
 * building polygons and 1D hydraulic link values, writing into the given workspace under a fixed
 * output name. ExecuteAsync builds the inner tool and awaits its Execute from the shared base
 * class. It throws when the run failed and otherwise returns the first two tool outputs.
 */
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
/// "Generate Open Channel Hydraulic Model 2D Area" in the toolset
/// "Generate Open Channel Hydraulic Model Areas [rdh2d_flood]"
/// </summary>
internal class Generate2DAreaForOpenChannelHydraulicModel
{
  public static async Task<(FeatureClass dataArea, RelationshipClass directionArea)>
    ExecuteAsync(string workspace,
      FeatureClass flowPath, FeatureClass buildingPolygon, FeatureClass linkHydraulicValues1D)
  {
    var gpTool = new GenerateInner(workspace, flowPath, buildingPolygon, 
      linkHydraulicValues1D);

    var outputs = await gpTool.Execute();
    // A failed run becomes an exception, so callers never receive partial outputs.
    if (GeoprocessingUtils.Failed(outputs))
    {
      throw new Exception("Execution of tool rdh2d.GenerateOpenChannelHydraulicModel2DArea2 was not successful.");
    }

    // Outputs are read by position: the first is cast to a feature class and the second to a
    // relationship class. A change in the tool's output order makes these casts throw
    // InvalidCastException.
    var dataArea = (FeatureClass)outputs.ReturnValue.First().Value;
    var directionArea = (RelationshipClass)outputs.ReturnValue.Skip(1).First().Value;
    return (dataArea, directionArea);
  }

  class GenerateInner : FogProGeoprocessingTool<IGPResult>
  {
    private readonly string _outputName;
    private readonly FeatureClass _flowPath;
    private readonly FeatureClass _buildingPolygon;
    private readonly FeatureClass _linkHydraulicValues1D;

    public GenerateInner(string outputGeodatabase, FeatureClass flowPath, FeatureClass buildingPolygon, FeatureClass linkHydraulicValues1D) 
      : base(outputGeodatabase)
    {
      _flowPath = flowPath;
      _buildingPolygon = buildingPolygon;
      _linkHydraulicValues1D = linkHydraulicValues1D;
      // The output name is fixed, so every run writes under the same name in the workspace given.
      _outputName = "RDH2D_Flood_Structure_Data2D";
    }

    protected override string ToolName => "rdh2d.GenerateOpenChannelHydraulicModel2DArea2";
    protected override IReadOnlyList<string> GetParameters()
    {
      // The fixed output name follows the output path, then the three input layers in the tool's
      // order.
      var result = Geoprocessing.MakeValueArray(_outputPath, _outputName, _flowPath, 
        _buildingPolygon, _linkHydraulicValues1D);

      return result;
    }
  }
}
