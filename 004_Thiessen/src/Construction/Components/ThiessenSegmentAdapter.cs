/*
 * Abstract base whose subclasses decide in AddSegment whether to accept a segment. An attached
 * ThiessenSegmentAdapterEngine does the geometry work. RegisterNewSegment records the parent id
 * and prepares the segment's representing points. It then updates the distances of each
 * DistancedPolygonEdge on the boundary before storing the segment in the registry.
 */
using System.Linq;

namespace Thiessen.Construction.Components
{
    public abstract class ThiessenSegmentAdapter : ThiessenLineCollectionAdapter
    {
        private ThiessenSegmentAdapterEngine m_engine;

        public ThiessenSegmentAdapterEngine Engine
        {
            get => m_engine;
            set
            {
                m_engine = value;
                // The engine is bound back to this adapter so that its clone and split steps can
                // read this adapter's Tolerance and Boundary. Assigning null leaves the previous
                // engine's Adapter as it was.
                if(m_engine != null)
                {
                    m_engine.Adapter = this;
                }
            }
        }

        public abstract bool AddSegment(IThiessenSegment newSegment);

        protected bool IntersectsBoundaryPolygon(IThiessenSegment newSegment)
        {
            // An empty boundary counts as intersecting, so every segment passes when no ring is
            // present.
            return Boundary.IsEmpty ||
                   Boundary.Any(boundingPolygon => Intersects(boundingPolygon, newSegment));
        }

        private bool Intersects(IThiessenRing boundingPolygon, IThiessenSegment newSegment)
        {
            return Engine.Intersects(boundingPolygon, newSegment);
        }

        protected ThiessenSegmentAdapter(double tolerance) : base(tolerance) { }

        protected void CloneAndRegisterSegment(IThiessenSegment newSegment)
        {
            var clonedSegment = Engine.CloneSegment(newSegment);
            RegisterNewSegment(clonedSegment);
        }

        public void RegisterNewSegment(IThiessenSegment newSegment)
        {
            m_segmentRegistry.RegisterParentIdIfRequired(newSegment.ParentID);
            newSegment.MakeSimpleRepresentingPoints();
            foreach(var boundingPolygon in Boundary)
            {
                foreach(var polygonLine in boundingPolygon.Lines)
                {
                    if(polygonLine is DistancedPolygonEdge)
                    {
                        ((DistancedPolygonEdge)polygonLine).CalculateDistances(newSegment);
                    }
                }
            }
            m_segmentRegistry.RegisterSegment(newSegment);
        }
    }
}
