/*
 * Enumerable set of Thiessen rings. It reports its extent and emptiness, converts to raw data or
 * an engine polygon, and intersects segments.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenBoundary : IEnumerable<IThiessenRing>
	{
		void Add(IThiessenRing ring);
        Extent CalculateExtent();
		bool IsEmpty { get; }
		IThiessenResultPolygonRawData ToRawData();
		IEnginePolygon BoundaryAsPolygon { get; }
        IEnumerable<IEngineSegment> Intersect(IThiessenSegment newSegment);
	}
}
