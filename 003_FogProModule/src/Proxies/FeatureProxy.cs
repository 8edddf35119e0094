/*
 * Row wrapper for features that adds reading and setting the geometry, and reports its table as a
 * FeatureClassProxy rather than a plain table proxy.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class FeatureProxy : RowProxy, IFeature
{
    private readonly Feature _feature;

    public FeatureProxy(Feature feature) : base(feature)
    {
        _feature = feature;
    }

    public Geometry GetShape()
    {
        return _feature.GetShape();
    }

    public void SetShape(Geometry shape)
    {
        _feature.SetShape(shape);
    }

    public override ITable GetTable()
    {
        return new FeatureClassProxy(_feature.GetTable());
    }
}
