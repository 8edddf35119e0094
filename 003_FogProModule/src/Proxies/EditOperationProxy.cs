/*
 * Wraps a platform edit operation, unwrapping table, row and dataset proxies before each queued
 * edit and converting null attribute values to database nulls. Edits are collected until Execute
 * or ExecuteAsync runs them, and ErrorMessage is read from the wrapped operation.
 */
using ArcGIS.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Editing;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditOperationProxy : IEditOperation
{
    private readonly EditOperation _editOperation;

    public EditOperationProxy(EditOperation editOperation)
    {
        _editOperation = editOperation;
    }

    public string Name { get => _editOperation.Name; set => _editOperation.Name = value; }

    public void Callback(Action<IFogProEditContext> action, params IDataset[] datasets)
    {
        // The callback receives a fresh EditContextProxy, and the datasets it touches are passed
        // as their inner platform datasets; each one must be a DatasetProxy.
        _editOperation.Callback(
            context => action.Invoke(new EditContextProxy(context)),
            datasets.Select(d => ((DatasetProxy) d).InternalDataset).ToArray());
    }

    public bool Execute()
    {
        return _editOperation.Execute();
    }

    public Task<bool> ExecuteAsync()
    {
        return _editOperation.ExecuteAsync();
    }

    public void Delete(ITable table, IEnumerable<long> oids)
    {
        _editOperation.Delete(((TableProxy) table).InternalTable, oids);
    }

    public IObjectID Create(ITable table, Dictionary<string, object> values)
    {
        // Builds a new dictionary, so the caller's dictionary is left as it is; for example,
        // {"NAME": null} is sent as {"NAME": DBNull.Value}.
        Dictionary<string, object> objectValues = values.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value ?? System.DBNull.Value);
        return new RowTokenProxy(_editOperation.Create(((TableProxy) table).InternalTable, objectValues));
    }

    public void Modify(IRow row, Dictionary<string, object> values)
    {
        Dictionary<string, object> objectValues = values.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value ?? System.DBNull.Value);
        _editOperation.Modify(((RowProxy) row).InternalRow, objectValues);
    }

    public string ErrorMessage => _editOperation.ErrorMessage;
}
