/*
 * Raw polygon data that carries a ready engine polygon.
 */
using Thiessen.CoreGeometry;

namespace Thiessen
{
    public interface IThiessenResultPredefinedPolygonRawData: IThiessenResultPolygonRawData
    {
        IEnginePolygon Polygon { get; set; }
    }
}
