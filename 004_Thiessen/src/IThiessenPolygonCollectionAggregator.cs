/*
 * Appends result collections into one PolygonCollection, with a tolerance and a reset.
 */
namespace Thiessen
{
	public interface IThiessenPolygonCollectionAggregator
	{
		double Tolerance { get; set; }
		IThiessenResultPolygonsCollection PolygonCollection { get; }
		void Reset();
		void AppendCollection(IThiessenResultPolygonsCollection collection);
	}
}
