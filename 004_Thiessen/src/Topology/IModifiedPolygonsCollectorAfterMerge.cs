/*
 * Builds a result collection from main topology polygons keyed by parent id.
 */
using System.Collections.Generic;

namespace Thiessen.Topology
{
    public interface IModifiedPolygonsCollectorAfterMerge
    {
        IThiessenResultPolygonsCollection CollectModifiedPolygons(Dictionary<int, ISimpleTopologyPolygon> mainPolygonsByParentId);
    }
}
