/*
 * Ring of polygon edges with indexed and cyclic access, insertion, size, a centroid and
 * line-intersection tests. Intersection with another ring returns groups of intersection edges.
 * UnionByIntersection takes another ring together with one such group.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen
{
	public interface IThiessenRing
	{
		IEnumerable<IThiessenPolygonEdge> Lines { get; }
		int LinesCount { get; }
		IThiessenPolygonEdge this[int index] { get; }
		double Width { get; }
		double Height { get; }
		FortuneVector Centroid { get; }
		void AddEdge(IThiessenPolygonEdge line);
		void InsertEdge(int position, IThiessenPolygonEdge line);
		void GetCentroidCoordinates(out double x, out double y);
		int GetEdgeIndex(IThiessenPolygonEdge edge);
        IThiessenPolygonEdge GetEdgeCyclic(int index);
        int UnwrapCyclicIndex(int index);
        IList<IList<IIntersectionPolygonEdge>> Intersection(IThiessenRing polygon);
        void UnionByIntersection(IThiessenRing polygon, IList<IIntersectionPolygonEdge> intersectionEdges);
        bool IntersectsLine(double x1, double y1, double x2, double y2);
	}
}
