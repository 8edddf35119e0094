/*
 * Adapts the edit-started event arguments, exposing the event's Guid and wrapping its edit
 * operation in a new proxy on every read.
 */
using System;
using ArcGIS.Desktop.Editing.Events;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditStartedEventArgsProxy : IEditStartedEventArgs
{
    private readonly EditStartedEventArgs _args;

    public EditStartedEventArgsProxy(EditStartedEventArgs args)
    {
        _args = args;
    }

    public IEditOperation Operation => new EditOperationProxy(_args.Operation);

    public Guid Guid => _args.Guid;
}
