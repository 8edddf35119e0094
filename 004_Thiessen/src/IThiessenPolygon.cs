/*
 * Enumerable, indexable ring list that grows through AddRing and exposes its last ring.
 */
using System.Collections.Generic;

namespace Thiessen
{
	public interface IThiessenPolygon : IEnumerable<IThiessenRing>
	{
		void AddRing(IThiessenRing ring);
		IThiessenRing LastRing { get; }
		int RingCount { get; }
		IThiessenRing this[int i] { get; }
	}
}
