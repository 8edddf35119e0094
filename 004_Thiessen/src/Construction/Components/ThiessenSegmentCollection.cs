/*
 * Stores segments both in insertion order and grouped by parent id, and keeps a running total of
 * their lengths. Add appends to both structures. PrecreateForParent lets a parent exist with no
 * segments. Enumeration and the integer indexer use the insertion-order list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Thiessen.Construction.Components
{
	public class ThiessenSegmentCollection : IThiessenSegmentCollection
	{
		public void Add(IThiessenSegment segment, int parentId)
		{
			IList<IThiessenSegment> parentSegments;
			if(!m_segmentsByParent.TryGetValue(parentId, out parentSegments))
			{
				// The parent's list is created on first use, so Add works without a prior
				// PrecreateForParent.
				m_segmentsByParent[parentId] = parentSegments = new List<IThiessenSegment>();
			}
			parentSegments.Add(segment);
			m_segments.Add(segment);
			// This class has no removal, so TotalLength only grows.
			TotalLength += segment.GetLength();
		}

		public double TotalLength { get; private set; }

		public void PrecreateForParent(int parentId)
		{
			if(!ContainsParent(parentId))
			{
				m_segmentsByParent[parentId] = new List<IThiessenSegment>();
			}
		}

		public bool ContainsParent(int parentId)
		{
			return m_segmentsByParent.ContainsKey(parentId);
		}

		public int SegmentsCount => m_segments.Count;

		public IThiessenSegment this[int index] => m_segments[index];

		public IList<IThiessenSegment> GetSegmentsByParent(int parentId)
		{
			// Returns null for a parent that was never added or precreated.
			m_segmentsByParent.TryGetValue(parentId, out var segmentsByParent);
			return segmentsByParent;
		}

		public IEnumerable<int> ParentIds => m_segmentsByParent.Keys;

		private readonly IList<IThiessenSegment> m_segments = new List<IThiessenSegment>();
		private readonly IDictionary<int, IList<IThiessenSegment>> m_segmentsByParent = new Dictionary<int, IList<IThiessenSegment>>();

		public IEnumerator<IThiessenSegment> GetEnumerator()
		{
			return m_segments.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
