/*
 * Engine ring of segments with indexed access, point listing, and closure and exterior flags. Its
 * distance from a point also reports the position along the ring. Segments can be replaced and
 * paths added, and CloneEmpty returns another ring.
 */
using System.Collections.Generic;

namespace Thiessen.CoreGeometry
{
    public interface IEngineRing : IEngineGeometry
    {
        IEnumerable<IEngineSegment> ToSegments();
        void ReplaceSegment(int segmentIndex, params IEngineSegment[] newSegments);
        double GetDistanceFromPoint(IEnginePoint point, out double distanceAlongRing);
        int SegmentCount { get; }
        IEngineSegment GetSegment(int index);
        IEngineRing CloneEmpty();
        /// <see cref="IsExterior"/> does not change its value as a result of that operation.
        void ReverseOrientation();
        bool IsClosed { get; }
        bool IsExterior { get; }
        void AddEdge(IEnginePath path);
        IEnumerable<IEnginePoint> ToPoints();
    }
}
