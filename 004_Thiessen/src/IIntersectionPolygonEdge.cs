/*
 * Polygon edge that also stores indices of two polygons.
 */
namespace Thiessen
{
	public interface IIntersectionPolygonEdge : IThiessenPolygonEdge
	{
		int FirstPolygonIndex { get; set; }
		int SecondPolygonIndex { get; set; }
	}
}
