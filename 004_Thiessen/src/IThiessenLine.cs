/*
 * Wraps an engine polyline with its parent ID and shape flags. It converts to a simplified
 * polyline, analyzes its properties, tests a boundary or another line's shape, and splits at a
 * point within a tolerance.
 */
using Thiessen.Construction.Components;
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenLine : IThiessenExtentProvider
	{
		/// <summary>
		/// The ID identifying the client polyline, which owns this thiessen polyline.
		/// </summary>
		int ParentID { get; set; }
		IEnginePolyline Polyline { get; }
        bool IsEmpty { get; }
		bool IsSingleSegmentLine { get; set; }
		bool ContainLinesOnly { get; set; }
        SimplifiedPolyline ToSimplifiedPolyline();
        ILineProperties AnalyzeSimpleProperties();
        bool IsIntersectingBoundary(IThiessenBoundary boundary);
        bool IsShapeEqualsTo(IThiessenLine otherLine);
		void SplitAtPointIfRequired(IEnginePoint point, double tolerance);
	}
}
