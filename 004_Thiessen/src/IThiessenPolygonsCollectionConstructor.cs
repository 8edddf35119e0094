/*
 * Turns a line collection and a boundary into a collection of raw polygon data.
 */
namespace Thiessen
{
    public interface IThiessenPolygonsCollectionConstructor
    {
        IThiessenResultPolygonRawDataCollection MakeThiessenPolygons(IThiessenLineCollection thiessenLineCollection, IThiessenBoundary boundary);
    }
}
