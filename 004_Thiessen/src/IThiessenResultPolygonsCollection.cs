/*
 * Result polygons addressed by Oid, with counts, enumeration of polygons and Oids, and a copy
 * sorted by Oid. Polygons without an Oid slot go to a separate unassigned list with its own count.
 */
using System.Collections.Generic;

namespace Thiessen
{
    public interface IThiessenResultPolygonsCollection
    {
        IThiessenResultantPolygon this[int oid] { get; set; }
        int PolygonCount { get; }
        IEnumerable<IThiessenResultantPolygon> Polygons { get; }
        IEnumerable<int> Oids { get; }
        void Add(IThiessenResultantPolygon polygon);
        bool ContainsPolygonOid(int oid);
        int UnassignedPolygonCount { get; }
        IEnumerable<IThiessenResultantPolygon> UnassignedPolygons { get; }
        void AddUnassignedPolygon(IThiessenResultantPolygon polygon);
        SortedList<int, IThiessenResultantPolygon> ToSorted();
    }
}
