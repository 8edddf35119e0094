/*
 * Builds result polygons and returns them as a result collection.
 */
namespace Thiessen
{
	public interface IThiessenPolygonBuilderForPoints
	{
		IThiessenResultPolygonsCollection BuildPolygons();
	}
}
