// Stands in for ArcGIS.Core.Geometry.ReadOnlyPointCollection, ReadOnlySegmentCollection and ReadOnlyPartCollection of the ArcGIS Pro SDK.
using System.Collections;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    /// <summary>The vertices of a shape, read only.</summary>
    public sealed class ReadOnlyPointCollection : IReadOnlyList<MapPoint>
    {
        private readonly IReadOnlyList<MapPoint> _points;

        internal ReadOnlyPointCollection(IReadOnlyList<MapPoint> points)
        {
            _points = points;
        }

        public MapPoint this[int index] => _points[index];

        public int Count => _points.Count;

        public IEnumerator<MapPoint> GetEnumerator() => _points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The segments of one part (path or ring) of a multipart shape.</summary>
    public sealed class ReadOnlySegmentCollection : IReadOnlyList<Segment>
    {
        private readonly List<Segment> _segments = new List<Segment>();

        internal ReadOnlySegmentCollection(IReadOnlyList<Coordinate> vertices, SpatialReference spatialReference)
        {
            Vertices = vertices;
            SpatialReference = spatialReference;
            // Each pair of consecutive vertices becomes a straight LineSegment, so IsCurve is
            // false for every segment here; in the ArcGIS Pro SDK a part can also hold elliptic
            // arc and cubic Bézier segments.
            for (int i = 0; i + 1 < vertices.Count; i++)
            {
                _segments.Add(new LineSegment(new MapPoint(vertices[i].X, vertices[i].Y, spatialReference),
                    new MapPoint(vertices[i + 1].X, vertices[i + 1].Y, spatialReference), spatialReference));
            }
        }

        internal IReadOnlyList<Coordinate> Vertices { get; }

        public SpatialReference SpatialReference { get; }

        public Segment this[int index] => _segments[index];

        public int Count => _segments.Count;

        public IEnumerator<Segment> GetEnumerator() => _segments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The parts of a multipart shape.</summary>
    public sealed class ReadOnlyPartCollection : IReadOnlyList<ReadOnlySegmentCollection>
    {
        private readonly List<ReadOnlySegmentCollection> _parts = new List<ReadOnlySegmentCollection>();

        internal ReadOnlyPartCollection(IReadOnlyList<Coordinate[]> parts, SpatialReference spatialReference)
        {
            foreach (var part in parts)
            {
                _parts.Add(new ReadOnlySegmentCollection(part, spatialReference));
            }
        }

        public ReadOnlySegmentCollection this[int index] => _parts[index];

        public int Count => _parts.Count;

        public IEnumerator<ReadOnlySegmentCollection> GetEnumerator() => _parts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
