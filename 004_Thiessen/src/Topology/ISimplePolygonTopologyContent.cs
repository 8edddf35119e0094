namespace Thiessen.Topology
{
    /// <summary>
    /// Polygons and shared edges of a built topology.
    /// </summary>
    public interface ISimplePolygonTopologyContent
    {
    }
}
