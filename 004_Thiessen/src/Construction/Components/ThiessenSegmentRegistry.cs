/*
 * Fills a ThiessenSegmentCollection and keeps a separate list of parent ids in the order they were
 * first registered through RegisterParentIdIfRequired.
 */
using System.Collections.Generic;

namespace Thiessen.Construction.Components
{
    public class ThiessenSegmentRegistry : IThiessenSegmentRegistry
    {
        public ThiessenSegmentRegistry()
        {
            ParentIds = new List<int>();
            ThiessenSegments = new ThiessenSegmentCollection();
        }

        public void RegisterParentIdIfRequired(int parentId)
        {
            // This check keeps ParentIds free of duplicates. A parent created only by
            // RegisterSegment never enters ParentIds.
            if (!ThiessenSegments.ContainsParent(parentId))
            {
                ThiessenSegments.PrecreateForParent(parentId);
                ParentIds.Add(parentId);
            }
        }

        public void RegisterSegment(IThiessenSegment newSegment)
        {
            ThiessenSegments.Add(newSegment, newSegment.ParentID);
        }

        public int RegisteredSegmentsCount => ThiessenSegments.SegmentsCount;

        public List<int> ParentIds { get; private set; }

        public IThiessenSegmentCollection ThiessenSegments { get; private set; }
    }
}
