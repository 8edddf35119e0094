/*
 * Adapts the edit-completing event arguments, wrapping the pending operation on each read and
 * passing cancellation, with or without a message, straight to the platform args.
 */
using System;
using ArcGIS.Desktop.Editing.Events;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditCompletingEventArgsProxy : IEditCompletingEventArgs
{
    private readonly EditCompletingEventArgs _args;

    public EditCompletingEventArgsProxy(EditCompletingEventArgs args)
    {
        _args = args;
    }

    public IEditOperation Operation => new EditOperationProxy(_args.Operation);

    public Guid Guid => _args.Guid;

    public void CancelEdit()
    {
        _args.CancelEdit();
    }

    public void CancelEdit(string message)
    {
        _args.CancelEdit(message);
    }
}
