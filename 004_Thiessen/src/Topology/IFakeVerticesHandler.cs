/*
 * Removes fake vertices from a settable polygon topology content.
 */
namespace Thiessen.Topology
{
    public interface IFakeVerticesHandler
    {
        ISimplePolygonTopologyContent TopologyContent { get; set; }
        void RemoveFakeVertices();
    }
}
