/*
 * Base raw polygon data, holding only a settable polygon id.
 */
namespace Thiessen
{
	public interface IThiessenResultPolygonRawData
	{
		int PolygonId { get; set; }
	}
}
