/*
 * Base for dataset wrappers: it holds the platform dataset, exposes it so other proxies can unwrap
 * it, and disposes it.
 */
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal abstract class DatasetProxy : IDataset
{
    private readonly Dataset _dataset;

    protected DatasetProxy(Dataset dataset)
    {
        _dataset = dataset;
    }

    public Dataset InternalDataset => _dataset;

    public virtual void Dispose()
    {
        _dataset?.Dispose();
    }
}
