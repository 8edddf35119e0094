/*
 * Table wrapper for feature classes whose only change is that GetDefinition returns a
 * FeatureClassDefinitionProxy, giving callers shape and spatial reference details.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class FeatureClassProxy : TableProxy, IFeatureClass
{
    private readonly FeatureClass _featureClass;

    public FeatureClassProxy(FeatureClass featureClass) : base(featureClass)
    {
        _featureClass = featureClass;
    }

    public override ITableDefinition GetDefinition()
    {
        return new FeatureClassDefinitionProxy(_featureClass.GetDefinition());
    }
}
