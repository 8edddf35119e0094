/*
 * Wraps a row cursor: MoveNext advances it, and Current wraps the row it points at.
 */
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class RowCursorProxy : IRowCursor
{
    private readonly RowCursor _cursor;

    public RowCursorProxy(RowCursor cursor)
    {
        _cursor = cursor;
    }

    public void Dispose()
    {
        _cursor?.Dispose();
    }

    public bool MoveNext()
    {
        return _cursor.MoveNext();
    }

    public IRow Current
    {
        get
        {
            // Each read of Current builds a new proxy, a FeatureProxy for features and a RowProxy
            // otherwise.
            if (_cursor.Current is Feature feature)
            {
                return new FeatureProxy(feature);
            }
            
            return new RowProxy(_cursor.Current);
        }
    }
}
