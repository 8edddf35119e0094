/*
 * Wraps a TableDefinition to answer field questions: index lookup, presence checks, sets of all or
 * only editable field names, and field lists wrapped as FieldProxy. Disposing it disposes the
 * wrapped definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class TableDefinitionProxy : ITableDefinition, IDisposable
{
	protected readonly TableDefinition _tableDefinition;

	public TableDefinitionProxy(TableDefinition tableDefinition)
	{
		_tableDefinition = tableDefinition;
	}

	public int FindField(string name)
	{
		return _tableDefinition.FindField(name);
	}

	public bool ContainsField(string name)
	{
		// FindField returns a negative index for an unknown name, so any non-negative result means
		// the field exists.
		return _tableDefinition.FindField(name) >= 0;
	}

	public HashSet<string> GetEditableFieldNames()
	{
		return _tableDefinition.GetFields().Where((Field f) => f.IsEditable).Select((Field f) => f.Name)
			.ToHashSet();
	}

	public HashSet<string> GetFieldNames()
	{
		return _tableDefinition.GetFields().Select((Field f) => f.Name).ToHashSet();
	}

	public List<IField> GetFields()
	{
		return _tableDefinition.GetFields().Select((Field f) => (IField)new FieldProxy(f)).ToList();
	}

	public string GetObjectIDField()
	{
		return _tableDefinition.GetObjectIDField();
	}

	public void Dispose()
	{
		_tableDefinition?.Dispose();
	}
}
