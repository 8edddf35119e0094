/*
 * Enumerable segments added under a parent id, indexable by position or by parent, with total
 * length, counts and precreation of empty parents.
 */
using System.Collections.Generic;

namespace Thiessen
{
	public interface IThiessenSegmentCollection : IEnumerable<IThiessenSegment>
	{
		void Add(IThiessenSegment segment, int parentId);
		double TotalLength { get; }
		int SegmentsCount { get; }
		IEnumerable<int> ParentIds { get; }
		void PrecreateForParent(int parentId);
		bool ContainsParent(int parentId);
		IThiessenSegment this[int index] { get; }
		IList<IThiessenSegment> GetSegmentsByParent(int parentId);
	}

}
