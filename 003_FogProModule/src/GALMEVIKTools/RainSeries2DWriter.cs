using Google.Protobuf;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FogProModule.GALMEVIKTools;
internal class RainSeries2DWriter
{
    /// <summary>
    /// Writes cell and building series into one protobuf message with a fixed interval width of
    /// 300.
    /// </summary>
    public void WriteToStream(IDictionary<int, double[]> values, IDictionary<string, double[]> buildingValues, string modelGuid, Stream stream)
    {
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
            // Values are written in array order, one per time step.
            cellRainSeries.RainDepthValues.Add(keyValuePair.Value);
            rainSeries.CellRainSeries.Add(cellRainSeries);
        }

        foreach (var keyValuePair in buildingValues)
        {
            var cellRainSeries = new evdania.he2d.RainSeries2d.Types.BuildingRainSeries
            {
                BuildingName = keyValuePair.Key,
            };
            cellRainSeries.RainDepthValues.Add(keyValuePair.Value);
            rainSeries.Building2DRainSeries.Add(cellRainSeries);
        }

        // Writes without a length prefix, so the message must be the only content that is read
        // back.
        rainSeries.WriteTo(stream);
    }

    /// <summary>
    /// Reads the whole stream as one message; duplicate cell IDs or building names make Add throw.
    /// </summary>
    public void ReadFromStream(Stream stream, out string guid, out Dictionary<int, double[]> dict, out Dictionary<string, double[]> buildingDict)
    {
        using var coded = new CodedInputStream(stream);
        var pipeRainValue = evdania.he2d.RainSeries2d.Parser.ParseFrom(coded);
        guid = pipeRainValue.ModelGuid;
        dict = new Dictionary<int, double[]>();
        foreach (var cell in pipeRainValue.CellRainSeries)
        {
            dict.Add(cell.CellId, cell.RainDepthValues.ToArray());
        }

        buildingDict = new Dictionary<string, double[]>();
        foreach (var cell in pipeRainValue.Building2DRainSeries)
        {
            buildingDict.Add(cell.BuildingName, cell.RainDepthValues.ToArray());
        }
    }
}
