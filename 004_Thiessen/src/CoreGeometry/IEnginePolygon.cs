/*
 * Engine polygon built from rings. It reports area, closure and exterior rings, and lists exterior
 * and interior rings. It tests intersection, containment and overlap against other geometry. It
 * intersects with a segment, a polygon or an extent, and has void members to append, clip or
 * simplify.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Diagrams;

namespace Thiessen.CoreGeometry
{
    public interface IEnginePolygon : IEngineGeometry
    {
        void AddRing(IEngineRing ring);
        bool IsAnyhowIntersecting(IEngineGeometry geometry);
        bool Contains(IEngineGeometry geometry);
        bool IsStrongOverlapping(IEnginePolyline polyline);
        double Area { get; }
        void AppendPolygon(IEnginePolygon otherPolygon);
        IEnumerable<IEngineSegment> Intersect(IEngineSegment segment);
        IEnginePolygon Intersect(IEnginePolygon polygon);
        void ClipBy(IEnginePolygon polygon);
        IEnumerable<IEngineRing> GetExteriorRings();
        IEnumerable<IEngineRing> GetInteriorRings(IEngineRing exteriorRing);
        IEnginePolygon Intersect(Extent envelope);
        void Simplify();
        bool IsClosed { get; }
        bool HasExteriorRings { get; }
    }
}
