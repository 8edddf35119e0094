/*
 * Collects, for each site area object ID, the polygon pieces that fall into different catchments,
 * each tagged with its catchment object ID. DividedSiteAreas creates one DividedSiteArea per OID
 * on the first AddPart and passes that same geometry as its reference polygon. DividedSiteArea
 * splits multipart pieces into single parts and drops empty or zero-area ones.
 * RemoveAreasNotToBeSplitted discards areas touching fewer than two catchments, and
 * RemoveDuplicatedParts removes geometrically equal pieces when the summed piece area exceeds the
 * reference area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.SpatialIndex;
using Envelope = NetTopologySuite.Geometries.Envelope;

namespace FogProModule.Tools;

internal class DividedSiteArea
{
    private readonly Polygon _originalPolygon;

    public DividedSiteArea(int oid, Polygon originalPolygon)
    {
        _originalPolygon = originalPolygon;
        Oid = oid;
        DevidedParts = new List<GeometryAndCatchmentOid>();
    }

    public int Oid { get; private set; }

    /// <summary>
    /// Counts distinct catchments, not parts: two parts in catchment 3 and one in catchment 5 give
    /// 2.
    /// </summary>
    public int GetCatchmentCount()
    {
        HashSet<long> catchmentOids = new();
        foreach (GeometryAndCatchmentOid part in DevidedParts)
            catchmentOids.Add(part.CatchmentOid);
        return catchmentOids.Count;
    }

    public void AddPart(Polygon part, int catchmentOid)
    {
        // Polygons with more than one exterior ring are exploded, so that every stored part has a
        // single outer ring.
        if (part.ExteriorRingCount > 1)
        {
            foreach (var geo in GeometryEngine.Instance.MultipartToSinglePart(part))
                if (geo is Polygon poly)
                    AddSinglePart(poly, catchmentOid);
        }
        else
        {
            AddSinglePart(part, catchmentOid);
        }
    }

    private void AddSinglePart(Polygon geometry, int catchmentOid)
    {
        if (geometry.IsEmpty)
            return;
        // Zero-area slivers are dropped in the same way as empty geometries.
        if (geometry.Area < double.Epsilon)
            return;

        DevidedParts.Add(new GeometryAndCatchmentOid(catchmentOid, geometry));
    }

    public List<GeometryAndCatchmentOid> DevidedParts { get; private set; }

    public bool IsAreaWithOnePart
    {
        get { return DevidedParts.Count == 1; }
    }

    public Dictionary<string, object> RowValues { get; private set; }

    private bool IsSuspectedDividedByOverlappingDevisionAreas()
    {
        // Area tolerance that absorbs rounding in the summed part areas; only an excess beyond it
        // is treated as overlap.
        const double roundingTolerance =
            2e-6;

        double areaOriginal = _originalPolygon.Area;
        double areaStoredPolys = GetTotalArea();

        return areaStoredPolys - areaOriginal > roundingTolerance;
    }

    public double GetTotalArea()
    {
        return DevidedParts.Sum(part => part.Geometry.Area);
    }

    public void RemoveDuplicatedParts()
    {
        if (DevidedParts.Count == 0)
            return;

        // A single part cannot have a duplicate; both early returns also skip building the spatial
        // index.
        if (IsAreaWithOnePart)
            return;

        // If the parts add up to no more than the reference area plus the tolerance, nothing is
        // removed.
        if (!IsSuspectedDividedByOverlappingDevisionAreas())
            return;
        
        Dictionary<Polygon, HashSet<GeometryAndCatchmentOid>> dictEqualGeometries = new ();

        SimpleSpatialIndex<GeometryAndCatchmentOid> spatialIndex = new ();

        foreach (GeometryAndCatchmentOid part in DevidedParts )
        {
            spatialIndex.AddGeometry(part);
        }

        foreach (GeometryAndCatchmentOid part in DevidedParts )
        {
            bool equalsPartAlreadyReported = false;
            
            // The envelope lookup limits the exact equality test to candidates near this part.
            foreach (var partInQuestion in spatialIndex.GetPotentiallyIntersectingGeometries(part.Envelope))
            {
                if ( partInQuestion == part)
                    continue;

                if (GeometryEngine.Instance.Equals(partInQuestion.Geometry, part.Geometry))
                {
                    equalsPartAlreadyReported = true;
                    break; 
                }
            }

            if (equalsPartAlreadyReported)
            {
                // Groups parts by geometric equality rather than by reference: a part equal to an
                // existing key joins that key's set.
                var refPart = dictEqualGeometries.Keys.FirstOrDefault(p=>GeometryEngine.Instance.Equals(p, part.Geometry));

                if (refPart == null)
                    dictEqualGeometries.Add(part.Geometry, new HashSet<GeometryAndCatchmentOid>() { part });
                else
                {
                    dictEqualGeometries[ refPart ].Add(part);
                }
            }
        }

        foreach (var duplPartsPerGeo in dictEqualGeometries.Values)
        {
            var lst = duplPartsPerGeo.ToList();
            // All but the last element of each group are removed, so exactly one of the equal
            // parts survives; three equal parts A, B and C leave one.
            for (var index = 0; index < lst.Count-1; index++)
            {
                DevidedParts.Remove(lst[index]);
            }

        }
        
    }


    /// <summary>
    /// Part geometry plus a cached envelope and NetTopologySuite multipolygon, which UpdateGeometry
    /// refreshes together with the geometry.
    /// </summary>
    public class GeometryAndCatchmentOid : IExtentProvider
    {
        NetTopologySuite.Geometries.MultiPolygon _netTopoGeometry;
        public GeometryAndCatchmentOid(int oid, Polygon geometry)
        {
            CatchmentOid = oid;
            Geometry = geometry;
            Envelope = new NetTopologySuite.Geometries.Envelope(
                geometry.Extent.XMin, geometry.Extent.XMax, geometry.Extent.YMin, geometry.Extent.YMax);

            NetTopoGeometryConverter2 converter = new NetTopoGeometryConverter2();
            _netTopoGeometry = converter.GetNetTopoMultiPolygonFromEsriPolygon(geometry);
        }

        public int CatchmentOid { get; }

        public Polygon Geometry { get; private set; }

        public Envelope Envelope { get; private set; }

        public bool MarkedForDeletion { get; set; }
        public GeometryAndCatchmentOid LargerPartReference { get; set; }

        public void UpdateGeometry(Polygon geometry)
        {
            Geometry = geometry;

            Envelope = new NetTopologySuite.Geometries.Envelope(
                geometry.Extent.XMin, geometry.Extent.XMax, geometry.Extent.YMin, geometry.Extent.YMax);
            
            NetTopoGeometryConverter2 converter = new NetTopoGeometryConverter2();
            _netTopoGeometry = converter.GetNetTopoMultiPolygonFromEsriPolygon(geometry);
        }


        public Envelope[] GetRepresentingEnvelopes(double resolution)
        {
            List<Envelope> subEnvelopes =
                EnvelopeHelper.GetEnvelopesFromLineString(_netTopoGeometry, resolution);

            // Falls back to the overall envelope when the helper yields no sub-envelopes.
            if (subEnvelopes.Any())
                return subEnvelopes.ToArray();

            return new Envelope[] { Envelope };
        }
    }
}


internal class DividedSiteAreas : IEnumerable<DividedSiteArea>
{
    public void AddPart(int oid, int catchmentOid, Polygon geometry)
    {
        if (!m_dividedAreas.TryGetValue(oid, out var dividedArea))
            m_dividedAreas[oid] = dividedArea = new DividedSiteArea(oid, geometry);

        dividedArea.AddPart(geometry, catchmentOid);
    }

    public DividedSiteArea this[int oid]
    {
        get
        {
            // An unknown OID yields null.
            m_dividedAreas.TryGetValue(oid, out var dividedArea);
            return dividedArea;
        }
    }

    public IEnumerable<int> OidsInvolved => m_dividedAreas.Keys;

    public void RemoveForOid(int oid)
    {
        m_dividedAreas.Remove(oid);
    }

    public void RemoveAreasNotToBeSplitted()
    {
        // The OIDs are collected into a set before any removal, so the dictionary is not modified
        // while its values are being enumerated.
        foreach (var oid in m_dividedAreas.Values
                     .Where(dividedArea => dividedArea.GetCatchmentCount() < 2)
                     .Select(dividedArea => dividedArea.Oid) // Get the OID
                     .ToHashSet()) // Remove duplicates
        {
            RemoveForOid(oid);
        }
    }

    public IEnumerator<DividedSiteArea> GetEnumerator()
    {
        return m_dividedAreas.Values.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private readonly IDictionary<int, DividedSiteArea> m_dividedAreas = new Dictionary<int, DividedSiteArea>();
}
