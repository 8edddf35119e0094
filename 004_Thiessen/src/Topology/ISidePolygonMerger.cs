/*
 * Uses topology content and line bindings to return result polygons without outside geometries.
 */
namespace Thiessen.Topology
{
    public interface ISidePolygonMerger
    {
        ISimplePolygonTopologyContent TopologyContent { get; set; }
        IThiessenResultPolygonsCollection RemoveOutsideGeometries(IThiessenLineBindingCollection binding);
    }
}
