/*
 * Wraps an ArcGIS Pro Row behind the module's IRow interface. Field access turns DBNull into null
 * in both directions, and the row's fields and owning table come back as proxy types. Disposing
 * the proxy disposes the wrapped row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class RowProxy : IRow
{
	private Row _row;

	public Row InternalRow => _row;

	public RowProxy(Row row)
	{
		_row = row;
	}

	public object this[string fieldName]
	{
		get
		{
			object obj = _row[fieldName];
			// Callers see null rather than DBNull.Value for an empty field, and the setter maps
			// null back, so the geodatabase always receives DBNull.
			return (obj == DBNull.Value) ? null : obj;
		}
		set
		{
			_row[fieldName] = value ?? DBNull.Value;
		}
	}

	public object this[int fieldIndex]
	{
		get
		{
			object obj = _row[fieldIndex];
			return (obj == DBNull.Value) ? null : obj;
		}
		set
		{
			_row[fieldIndex] = value ?? DBNull.Value;
		}
	}

	public void Store()
	{
		_row.Store();
	}

	public long GetObjectID()
	{
		return _row.GetObjectID();
	}

	public void InvalidateFromEditContext(EditOperation.IEditContext context)
	{
		context.Invalidate(_row);
	}

	public List<IField> GetFields()
	{
		return (from f in _row.GetFields()
			select (IField)new FieldProxy(f)).ToList();
	}

	public virtual ITable GetTable()
	{
		return new TableProxy(_row.GetTable());
	}

	public void Dispose()
	{
		_row?.Dispose();
	}
}
