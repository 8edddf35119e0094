using Thiessen.CoreGeometry;

namespace Thiessen.Topology
{
    /// <summary>
    /// Polygon of the merge topology.
    /// </summary>
    public interface ISimpleTopologyPolygon
    {
        IEnginePolygon Geometry { get; }
    }
}
