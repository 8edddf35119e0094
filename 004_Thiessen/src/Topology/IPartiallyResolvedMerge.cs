/*
 * Merge outcome split into resolved polygons and unresolved areas.
 */
namespace Thiessen.Topology
{
    public interface IPartiallyResolvedMerge
    {
        IThiessenResultPolygonsCollection ResolvedPolygons { get; }
        ThiessenUnresolvedAreas UnresolvedAreas { get; }
    }
}
