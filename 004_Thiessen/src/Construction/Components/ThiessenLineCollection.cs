/*
 * Holds the segments of a set of lines, grouped by parent id, with a tolerance and a boundary, and
 * derives new collections from them. Both subcollection methods create an empty collection with
 * the same tolerance. They feed the kept segments to a segment adapter built for the new boundary,
 * and the adapter's FillCollection then replaces that collection's segments.
 * GetRepresentingGeometries turns each parent's segments into one multipoint of their representing
 * points, so those points must already have been made on the segments.
 */
using System.Collections.Generic;
using Thiessen.CoreGeometry;
using Thiessen.Topology;

namespace Thiessen.Construction.Components;

public class ThiessenLineCollection
    : IThiessenLineCollection,
      IThiessenLineCollectionEdit
{
    /// <summary>
    /// SetSegments replaces this whole collection, so the empty one created in the constructor
    /// stays empty until an adapter fills it.
    /// </summary>
    private IThiessenSegmentCollection m_thiessenSegments;

    public ThiessenLineCollection(double tolerance)
    {
        m_thiessenSegments = new ThiessenSegmentCollection();
        Tolerance = tolerance;
        // A fresh boundary is the default until SetBoundary is called.
        Boundary = new ThiessenBoundary();
    }

    public double Tolerance { get; private set; }

    private IThiessenBoundary Boundary { get; set; }

    public void SetBoundary(IThiessenBoundary boundary)
    {
        Boundary = boundary;
    }

    public double TotalLength => m_thiessenSegments.TotalLength;

    /// <summary>
    /// This is an explicit interface member, reached through the adapter's FillCollection cast, so
    /// callers holding this class type do not see it.
    /// </summary>
    void IThiessenLineCollectionEdit.SetSegments(IThiessenSegmentCollection segments)
    {
        m_thiessenSegments = segments;
    }

    public IEnumerable<IThiessenSegment> Segments => m_thiessenSegments;

    internal IList<IThiessenSegment> this[int parentId] => m_thiessenSegments.GetSegmentsByParent(parentId);

    /// <summary>
    /// A null parentIds set keeps every segment; otherwise only segments whose ParentID is in the
    /// set reach the adapter. The strict adapter then decides, against the given boundary, which of
    /// them end up in the returned collection.
    /// </summary>
    public IThiessenLineCollection MakeStrictlyFilteredSubcollection(HashSet<int> parentIds, IThiessenBoundary thiessenBoundary)
    {
        ThiessenLineCollection filteredCollection = CreateLineCollection();
        filteredCollection.SetBoundary(thiessenBoundary);

        StrictThiessenSegmentAdapter adapter = new StrictThiessenSegmentAdapter(Tolerance)
        {
            Boundary = thiessenBoundary,
            LineCollection = filteredCollection,
            Engine = CreateSegmentAdapterEngine()
        };

        foreach (IThiessenSegment segment in m_thiessenSegments)
        {
            if (parentIds != null && !parentIds.Contains(segment.ParentID))
            {
                continue;
            }

            adapter.AddSegment(segment);
        }

        // This must follow all AddSegment calls, because it is the step that writes the segments
        // into filteredCollection.
        adapter.FillCollection();

        return filteredCollection;
    }

    /// <summary>
    /// Unlike the strict variant, no parent filter applies and every segment is offered to the
    /// adapter.
    /// </summary>
    public IThiessenLineCollection MakeSubcollectionByBoundary(IThiessenBoundary newBoundary)
    {
        ThiessenLineCollection subcollection = CreateLineCollection();
        subcollection.SetBoundary(newBoundary);

        PossiblyParticipatingThiessenSegmentAdapter adapter =
            new PossiblyParticipatingThiessenSegmentAdapter(Tolerance)
            {
                Boundary = newBoundary,
                LineCollection = subcollection,
                Engine = CreateSegmentAdapterEngine()
            };

        foreach (IThiessenSegment segment in m_thiessenSegments)
        {
            adapter.AddSegment(segment);
        }

        adapter.FillCollection();

        return subcollection;
    }

    private ThiessenLineCollection CreateLineCollection()
    {
        return new ThiessenLineCollection(Tolerance);
    }

    /// <summary>
    /// Example: a parent with three segments whose last one has two representing points yields four
    /// points, one first point per segment plus that last point. Parents with no segments produce
    /// no binding.
    /// </summary>
    public IThiessenLineBindingCollection GetRepresentingGeometries()
    {
        ThiessenLineBindingCollection lineBindingCollection = new ThiessenLineBindingCollection();
        foreach (int parentId in m_thiessenSegments.ParentIds)
        {
            IList<IThiessenSegment> segments = m_thiessenSegments.GetSegmentsByParent(parentId);
            if (segments.Count <= 0)
            {
                continue;
            }

            // The multipoint is created to match the first segment's geometry before any points
            // are added.
            IEngineMultipoint points = EngineGeometryFactory.Default.CreateCompatibleMultipoint(segments[0].Segment);
            for (int j = 0; j < segments.Count; j++)
            {
                IThiessenSegment thiessenSegment = segments[j];
                points.AddPoint(thiessenSegment.QueryFirstRepresentingPoint());
            }

            IThiessenSegment lastThiessenSegment = segments[segments.Count - 1];
            if (lastThiessenSegment.RepresentedBySeveralPoints)
            {
                points.AddPoint(lastThiessenSegment.QueryLastRepresentingPoint());
            }

            IThiessenLineBinding lineBinding = new ThiessenLineBinding(parentId)
            {
                Shape = points
            };
            lineBindingCollection.Add(lineBinding);
        }

        return lineBindingCollection;
    }

    /// <summary>
    /// Converts the polygon to a boundary and reuses the boundary overload.
    /// </summary>
    public IThiessenLineCollection MakeSubcollectionByBoundary(IEnginePolygon newBoundary)
    {
        IThiessenBoundary boundary = ThiessenBoundary.FromPolygon(newBoundary);
        return MakeSubcollectionByBoundary(boundary);
    }

    private ThiessenSegmentAdapterEngine CreateSegmentAdapterEngine()
    {
        return new ThiessenSegmentAdapterEngine();
    }
}
