/*
 * Lines exposed as segments with a total length and a tolerance. It derives subcollections limited
 * by a boundary or a polygon, or filtered by parent ids, and returns its representing geometries
 * as bindings.
 */
using System.Collections.Generic;
using Thiessen.Construction.Components;
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenLineCollection
	{
        IEnumerable<IThiessenSegment> Segments { get; }
		IThiessenLineCollection MakeSubcollectionByBoundary(IThiessenBoundary newBoundary);
		IThiessenLineCollection MakeStrictlyFilteredSubcollection(HashSet<int> parentIds, IThiessenBoundary thiessenBoundary);
		double TotalLength { get; }
		double Tolerance { get; }
		IThiessenLineBindingCollection GetRepresentingGeometries();
		IThiessenLineCollection MakeSubcollectionByBoundary(IEnginePolygon newBoundary);
    }
}
