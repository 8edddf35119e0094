/*
 * Adapts row-changed event arguments, wrapping the changed row on each read of Row.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.ProxyInterfaces;
using Table = ArcGIS.Core.Data.Table;

namespace FogProModule.Proxies;

internal class RowChangedEventArgsProxy : IRowChangedEventArgs
{
    private readonly RowChangedEventArgs _args;

    public RowChangedEventArgsProxy(RowChangedEventArgs args)
    {
        _args = args;
    }

    public IRow Row => GetRow();

    private IRow GetRow()
    {
        var innerRow = _args.Row;
        // Features are matched first so that callers get a FeatureProxy with shape access; every
        // other row becomes a plain RowProxy.
        return innerRow switch
        {
            Feature innerFeature => new FeatureProxy(innerFeature),
            _ => new RowProxy(innerRow)
        };
    }
}
