/*
 * Pairs a polygon id with an engine polygon that is already built.
 */
using Thiessen.CoreGeometry;

namespace Thiessen.Construction.Components;

internal class ThiessenResultPredefinedPolygonRawData : IThiessenResultPredefinedPolygonRawData
{
    public int PolygonId { get; set; }
    public IEnginePolygon Polygon { get; set; }
}
