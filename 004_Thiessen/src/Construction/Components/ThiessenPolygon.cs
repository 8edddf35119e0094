/*
 * Keeps a polygon's rings in the order they were added and exposes them by index and by
 * enumeration; LastRing is the most recently added ring and stays null until the first AddRing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Thiessen.Construction.Components;

public class ThiessenPolygon : IThiessenPolygon
{
    private readonly List<IThiessenRing> m_rings = [];

    public void AddRing(IThiessenRing ring)
    {
        m_rings.Add(ring);
        LastRing = ring;
    }

    public IThiessenRing LastRing { get; private set; }

    public int RingCount => m_rings.Count;

    public IEnumerator<IThiessenRing> GetEnumerator()
    {
        return m_rings.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    IThiessenRing IThiessenPolygon.this[int i] => m_rings[i];
}
