/*
 * Does the geometric steps for a ThiessenSegmentAdapter: boundary intersection tests, cloning and
 * boundary splitting. Adapter must be set before CloneSegment or SplitByBoundaryAndRegister,
 * because both read its Tolerance. The split also reads its Boundary and registers results through
 * it.
 */
using Thiessen.CoreGeometry;
using System.Linq;

namespace Thiessen.Construction.Components
{
    public class ThiessenSegmentAdapterEngine
    {
        public ThiessenSegmentAdapter Adapter { get; set; }

        public bool Intersects(IThiessenRing boundingPolygon, IThiessenSegment newSegment)
        {
            IEngineSegment lineSegment = newSegment.Segment;
            return boundingPolygon.IntersectsLine(lineSegment.FromPoint.X, lineSegment.FromPoint.Y, lineSegment.ToPoint.X, lineSegment.ToPoint.Y);
        }

        public IThiessenSegment CloneSegment(IThiessenSegment newSegment)
        {
            return CreateSegment(newSegment, newSegment.Segment.CreateClone<IEngineSegment>());
        }

        private IThiessenSegment CreateSegment(IThiessenSegment newSegment, IEngineSegment segmentGeometry)
        {
            // The new segment keeps the source segment's ParentID and takes the adapter's
            // tolerance.
            return new ThiessenSegment(segmentGeometry, newSegment.ParentID, Adapter.Tolerance);
        }

        public bool SplitByBoundaryAndRegister(IThiessenSegment newSegment)
        {
            var intersectedSegments = Adapter.Boundary.Intersect(newSegment);
            // Returns false without registering anything when the boundary yields null or no
            // pieces. Otherwise each piece is registered as its own segment.
            if(intersectedSegments == null || !intersectedSegments.Any())
            {
                return false;
            }
            foreach(var segment in intersectedSegments)
            {
                var newBoundaryLimitedSegment = CreateSegment(newSegment, segment);
                Adapter.RegisterNewSegment(newBoundaryLimitedSegment);
            }
            return true;
        }
    }
}
