/*
 * Exposes the registered parent ids and the registered segment collection.
 */
using System.Collections.Generic;

namespace Thiessen
{
    public interface IThiessenSegmentRegistry
    {
        List<int> ParentIds { get; }

        IThiessenSegmentCollection ThiessenSegments { get; }
    }
}
