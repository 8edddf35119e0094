/*
 * Enumerable raw polygon data, added one at a time and looked up or checked by polygon id.
 */
using System.Collections.Generic;

namespace Thiessen
{
	public interface IThiessenResultPolygonRawDataCollection : IEnumerable<IThiessenResultPolygonRawData>
	{
        void Add(IThiessenResultPolygonRawData rawData);
		IThiessenResultPolygonRawData this[int polygonId] { get; }
		bool ContainsOidKey(int key);
    }
}
