/*
 * Wraps a row buffer so that its values are read and written with .NET null in place of DBNull.
 */
using System;
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class RowBufferProxy : IRowBuffer
{
    private readonly RowBuffer _rowBuffer;

    public RowBufferProxy(RowBuffer rowBuffer)
    {
        _rowBuffer = rowBuffer;
    }

    public object this[string fieldName]
    {
        get
        {
            // Reading a database null yields null; any other value, such as 0, is returned
            // unchanged.
            object v = _rowBuffer[fieldName];
            if (v == DBNull.Value)
            {
                return null;
            }

            return v;
        }
        // Writing null stores DBNull.Value, so buffer["NAME"] = null sets the field to database
        // null.
        set => _rowBuffer[fieldName] = value ?? DBNull.Value;
    }

    public object this[int fieldIndex]
    {
        get
        {
            object v = _rowBuffer[fieldIndex];
            if (v == DBNull.Value)
            {
                return null;
            }

            return v;
        }
        set => _rowBuffer[fieldIndex] = value ?? DBNull.Value;
    }

    public void Dispose()
    {
        _rowBuffer?.Dispose();
    }

    public RowBuffer InternalRowBuffer => _rowBuffer;
}
