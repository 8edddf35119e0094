/*
 * Holds result polygons keyed by Oid, at most one per Oid, and keeps a separate list of unassigned
 * polygons that does not count toward PolygonCount. Add replaces any entry with the same Oid, and
 * an empty polygon removes that Oid's entry instead. The indexer setter skips that emptiness
 * check. ToSorted copies the keyed entries into a list ordered by Oid.
 */
using System.Collections.Generic;
using Thiessen.Topology;

namespace Thiessen.CommonCore.Components
{
    public class ThiessenResultPolygonsCollection : IThiessenResultPolygonsCollection
    {
        private readonly Dictionary<int, IThiessenResultantPolygon> m_polygonsByOid = new Dictionary<int, IThiessenResultantPolygon>();
        private readonly List<IThiessenResultantPolygon> m_unassignedPolygons = new List<IThiessenResultantPolygon>();
        public IThiessenResultantPolygon this[int oid]
        {
            get
            {
                // An unknown Oid returns null rather than throwing, because TryGetValue leaves the
                // out value at its default.
                m_polygonsByOid.TryGetValue(oid, out IThiessenResultantPolygon resultantPolygon);
                return resultantPolygon;
            }
            // The value is stored as given, even when it is null or empty, and it replaces any
            // existing entry.
            set => m_polygonsByOid[oid] = value;
        }

        void IThiessenResultPolygonsCollection.Add(IThiessenResultantPolygon polygon) => Add(polygon);

        public void Add(IThiessenResultantPolygon polygon)
        {
            // Remove does nothing if the Oid is absent, so an empty polygon for a new Oid leaves
            // the collection unchanged.
            if (polygon.IsEmpty)
            {
                m_polygonsByOid.Remove(polygon.Oid);
                return;
            }
            m_polygonsByOid[polygon.Oid] = polygon;
        }

        public int PolygonCount => m_polygonsByOid.Count;

        public bool ContainsPolygonOid(int oid) => m_polygonsByOid.ContainsKey(oid);

        public IEnumerable<IThiessenResultantPolygon> Polygons => m_polygonsByOid.Values;

        public IEnumerable<int> Oids => m_polygonsByOid.Keys;

        public SortedList<int, IThiessenResultantPolygon> ToSorted()
        {
            var sortedList = new SortedList<int, IThiessenResultantPolygon>();
            // Dictionary keys are unique, so SortedList.Add cannot hit a duplicate key here.
            foreach (var pair in m_polygonsByOid)
            {
                sortedList.Add(pair.Key, pair.Value);
            }
            return sortedList;
        }

        public int UnassignedPolygonCount => m_unassignedPolygons.Count;

        public IEnumerable<IThiessenResultantPolygon> UnassignedPolygons => m_unassignedPolygons;

        public void AddUnassignedPolygon(IThiessenResultantPolygon polygon)
        {
            // Empty polygons are dropped. There is no duplicate check, so the same polygon can be
            // listed twice.
            if (polygon.IsEmpty) { return; }
            m_unassignedPolygons.Add(polygon);
        }
    }
}
