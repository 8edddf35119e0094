/*
 * Builds topology content from a collection of result polygons.
 */
namespace Thiessen.Topology
{
    public interface ISimplePolygonTopologyConstructor
	{
		ISimplePolygonTopologyContent BuildTopology(IThiessenResultPolygonsCollection members);
	}
}
