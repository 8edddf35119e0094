/*
 * Stores polygon raw data keyed by PolygonId. Add throws on a repeated id and the indexer throws
 * on an unknown one, so ContainsOidKey can check first; enumeration yields the stored values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Thiessen.Construction.Components;

public class ThiessenResultPolygonRawDataCollection : IThiessenResultPolygonRawDataCollection
{
    private readonly Dictionary<
        int,
        IThiessenResultPolygonRawData
    > m_dataByOid = [];

    public void Add(IThiessenResultPolygonRawData rawData)
    {
        m_dataByOid.Add(rawData.PolygonId, rawData);
    }

    public IThiessenResultPolygonRawData this[int polygonId] => m_dataByOid[polygonId];

    public IEnumerator<IThiessenResultPolygonRawData> GetEnumerator()
    {
        return m_dataByOid.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool ContainsOidKey(int key)
    {
        return m_dataByOid.ContainsKey(key);
    }
}
