/*
 * Wraps an insert cursor so that rows built in RowBufferProxy instances can be inserted, returning
 * the new object ID from each insert.
 */
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class InsertCursorProxy : IInsertCursor
{
    private readonly InsertCursor _insertCursor;

    public InsertCursorProxy(InsertCursor insertCursor)
    {
        _insertCursor = insertCursor;
    }

    public void Dispose()
    {
        // Flushes before disposing so that buffered inserts are written.
        _insertCursor.Flush();
        _insertCursor.Dispose();
    }

    public long Insert(IRowBuffer rowBuffer)
    {
        var rowBufferProxy = (RowBufferProxy) rowBuffer;
        return _insertCursor.Insert(rowBufferProxy.InternalRowBuffer);
    }
}
