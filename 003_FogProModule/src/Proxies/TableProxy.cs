/*
 * Wraps an ArcGIS Pro Table behind ITable and returns proxy objects for cursors, row buffers, rows
 * and definitions. It also fans the platform's row created, changed and deleted edit events out to
 * module callbacks. For each event kind it keeps one platform subscription per table, made when
 * the first callback registers and dropped when the last one is removed. Each handler wraps the
 * event arguments once and passes that same wrapper to every registered callback. Dispose releases
 * the base dataset and any subscriptions still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Editing.Events;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class TableProxy : DatasetProxy, ITable, IDataset, IDisposable
{
	private readonly Table _table;

	private SubscriptionToken _rowChangedToken;

	private SubscriptionToken _rowDeletedToken;

	private SubscriptionToken _rowCreatedToken;

	public Table InternalTable => _table;

	public Table GetInternalTable()
	{
		return _table;
	}

	/// <summary>
	/// These are sets, so registering the same delegate twice stores it once, and a single removal
	/// drops it; the order in which callbacks run isn't defined.
	/// </summary>
	private readonly HashSet<Action<IRowChangedEventArgs>> _rowChangedActions = new HashSet<Action<IRowChangedEventArgs>>();

	private readonly HashSet<Action<IRowChangedEventArgs>> _rowCreatedActions = new HashSet<Action<IRowChangedEventArgs>>();

	private readonly HashSet<Action<IRowChangedEventArgs>> _rowDeletedActions = new HashSet<Action<IRowChangedEventArgs>>();

	public TableProxy(Table table)
		: base(table)
	{
		_table = table;
	}

	public IRowCursor Search()
	{
		// The parameterless and filter-only searches use a recycling cursor, so one row object may
		// be reused between MoveNext calls; use the three-argument overload with false to get
		// independent rows.
		return new RowCursorProxy(_table.Search(null, true));
	}

	public IRowCursor Search(QueryFilter filter)
	{
		return new RowCursorProxy(_table.Search(filter, true));
	}

	public IRowCursor Search(QueryFilter filter, bool useRecyclingCursor)
	{
		return new RowCursorProxy(_table.Search(filter, useRecyclingCursor));
	}

	public IInsertCursor CreateInsertCursor()
	{
		return new InsertCursorProxy(_table.CreateInsertCursor());
	}

	public IRowBuffer CreateRowBuffer()
	{
		return new RowBufferProxy(_table.CreateRowBuffer());
	}

	public virtual ITableDefinition GetDefinition()
	{
		return new TableDefinitionProxy(_table.GetDefinition());
	}

	public void Delete(QueryFilter filter)
	{
		// DeleteRows removes every row that matches the filter in a single call.
		_table.DeleteRows(filter);
	}

	public string GetName()
	{
		return _table.GetName();
	}

	public long GetCount()
	{
		return _table.GetCount();
	}

	public long GetCount(QueryFilter filter)
	{
		return _table.GetCount(filter);
	}

	public void SubscribeRowCreatedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowCreatedToken == null)
		{
			// The platform event is subscribed once and filtered to this table; later callers only
			// join the callback set.
			_rowCreatedToken = RowCreatedEvent.Subscribe(OnRowCreated, _table, false);
		}
		_rowCreatedActions.Add(action);
	}

	private void OnRowCreated(RowChangedEventArgs args)
	{
		RowChangedEventArgsProxy parameter = new RowChangedEventArgsProxy(args);
		foreach (Action<IRowChangedEventArgs> rowCreatedAction in _rowCreatedActions)
		{
			rowCreatedAction(parameter);
		}
	}

	public void UnsubscribeRowCreatedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowCreatedActions.Contains(action))
		{
			_rowCreatedActions.Remove(action);
		}
		// Once no callbacks remain, the platform subscription is released and the token is
		// cleared, so the next Subscribe call creates a fresh subscription.
		if (!_rowCreatedActions.Any())
		{
			RowCreatedEvent.Unsubscribe(_rowCreatedToken);
			_rowCreatedToken = null;
		}
	}

	public void SubscribeRowChangedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowChangedToken == null)
		{
			_rowChangedToken = RowChangedEvent.Subscribe(OnRowChanged, _table, false);
		}
		_rowChangedActions.Add(action);
	}

	private void OnRowChanged(RowChangedEventArgs args)
	{
		RowChangedEventArgsProxy parameter = new RowChangedEventArgsProxy(args);
		foreach (Action<IRowChangedEventArgs> rowChangedAction in _rowChangedActions)
		{
			rowChangedAction(parameter);
		}
	}

	public void UnsubscribeRowChangedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowChangedActions.Contains(action))
		{
			_rowChangedActions.Remove(action);
		}
		if (!_rowChangedActions.Any())
		{
			RowChangedEvent.Unsubscribe(_rowChangedToken);
			_rowChangedToken = null;
		}
	}

	public void SubscribeRowDeletedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowDeletedToken == null)
		{
			_rowDeletedToken = RowDeletedEvent.Subscribe(OnRowDeleted, _table, false);
		}
		_rowDeletedActions.Add(action);
	}

	private void OnRowDeleted(RowChangedEventArgs args)
	{
		RowChangedEventArgsProxy parameter = new RowChangedEventArgsProxy(args);
		foreach (Action<IRowChangedEventArgs> rowDeletedAction in _rowDeletedActions)
		{
			rowDeletedAction(parameter);
		}
	}

	public void UnsubscribeRowDeletedEvent(Action<IRowChangedEventArgs> action)
	{
		if (_rowDeletedActions.Contains(action))
		{
			_rowDeletedActions.Remove(action);
		}
		if (!_rowDeletedActions.Any())
		{
			RowDeletedEvent.Unsubscribe(_rowDeletedToken);
			_rowDeletedToken = null;
		}
	}

	public IRow CreateRow(IRowBuffer rowBuffer)
	{
		// The buffer must come from CreateRowBuffer on a proxy, because it is cast to
		// RowBufferProxy to reach the underlying RowBuffer; any other IRowBuffer implementation
		// throws InvalidCastException.
		return new RowProxy(_table.CreateRow(((RowBufferProxy)rowBuffer).InternalRowBuffer));
	}

	public override void Dispose()
	{
		base.Dispose();
		if (_rowDeletedToken != null)
		{
			RowDeletedEvent.Unsubscribe(_rowDeletedToken);
		}
		if (_rowChangedToken != null)
		{
			RowChangedEvent.Unsubscribe(_rowChangedToken);
		}
		if (_rowCreatedToken != null)
		{
			RowCreatedEvent.Unsubscribe(_rowCreatedToken);
		}
	}
}
