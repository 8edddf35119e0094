/*
 * Adapts the edit context handed to an edit-operation callback, unwrapping datasets and rows
 * before invalidating them and passing abort requests through.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditContextProxy : IFogProEditContext
{
    private readonly EditOperation.IEditContext _editContext;

    public EditContextProxy(EditOperation.IEditContext editContext)
    {
        _editContext = editContext;
    }

    public void Invalidate(IDataset dataset)
    {
        // Arguments must be the proxies built by this layer; any other IDataset or IRow
        // implementation fails the cast with InvalidCastException.
        Dataset internalDataset = ((DatasetProxy) dataset).InternalDataset;
        _editContext.Invalidate(internalDataset);
    }

    public void Invalidate(IRow row)
    {
        Row innerRow = ((RowProxy) row).InternalRow;
        _editContext.Invalidate(innerRow);
    }

    public void Abort()
    {
        _editContext.Abort();
    }

    public void Abort(string errorMessage)
    {
        _editContext.Abort(errorMessage);
    }
}
