namespace Thiessen.Topology
{
    /// <summary>
    /// Edge shared by polygons of the merge topology.
    /// </summary>
    public interface ISimpleTopologyEdge
    {
    }
}
