/*
 * Serializes cell and building rain series into one RainSeries2d protobuf message and parses such
 * a message back into dictionaries. Cells are keyed by integer ID and buildings by name. Each
 * series carries its depth values in array order, so the timestep order of the arrays is
 * preserved.
 */
using Google.Protobuf;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FogProModule.GALMEVIKTools;
internal class RainSeries2DWriter
{
    public void WriteToStream(IDictionary<int, double[]> values, IDictionary<string, double[]> buildingValues, string modelGuid, Stream stream)
    {
        // The interval width is always written as 300 and is not returned by ReadFromStream.
        var rainSeries = new evdania.he2d.RainSeries2d
        {
            IntervalWidth = 300,
            ModelGuid = modelGuid
        };
        foreach (var keyValuePair in values)
        {
            var cellRainSeries = new evdania.he2d.RainSeries2d.Types.RainSeries
            {
                CellId = keyValuePair.Key,
            };
            // Values are appended in array order, so index k stays timestep k after a round trip.
            cellRainSeries.RainDepthValues.Add(keyValuePair.Value);
            rainSeries.CellRainSeries.Add(cellRainSeries);
        }

        foreach (var keyValuePair in buildingValues)
        {
            var buildingRainSeries = new evdania.he2d.RainSeries2d.Types.BuildingRainSeries
            {
                BuildingName = keyValuePair.Key,
            };
            buildingRainSeries.RainDepthValues.Add(keyValuePair.Value);
            rainSeries.Building2DRainSeries.Add(buildingRainSeries);
        }

        rainSeries.WriteTo(stream);
    }

    /// <summary>
    /// Returns the model GUID plus a fresh dictionary for cells and one for buildings.
    /// Dictionary.Add throws if the stream repeats a cell ID or a building name.
    /// </summary>
    public void ReadFromStream(Stream stream, out string guid, out Dictionary<int, double[]> dict, out Dictionary<string, double[]> buildingDict)
    {
        using var coded = new CodedInputStream(stream);
        var rainSeries = evdania.he2d.RainSeries2d.Parser.ParseFrom(coded);
        guid = rainSeries.ModelGuid;
        dict = new Dictionary<int, double[]>();
        foreach (var cell in rainSeries.CellRainSeries)
        {
            dict.Add(cell.CellId, cell.RainDepthValues.ToArray());
        }

        buildingDict = new Dictionary<string, double[]>();
        foreach (var building in rainSeries.Building2DRainSeries)
        {
            buildingDict.Add(building.BuildingName, building.RainDepthValues.ToArray());
        }
    }
}
