/*
 * Extends the table definition wrapper with feature class details: shape field name, spatial
 * reference and geometry type, each read from the wrapped definition.
 */
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class FeatureClassDefinitionProxy : TableDefinitionProxy, IFeatureClassDefinition
{
    /// <summary>
    /// Casts the base class's stored definition back to its subtype; the constructor only accepts a
    /// FeatureClassDefinition, so the cast holds.
    /// </summary>
    private FeatureClassDefinition FeatureClassDefinition => (FeatureClassDefinition)_tableDefinition;

    public FeatureClassDefinitionProxy(FeatureClassDefinition tableDefinition) : base(tableDefinition)
    {
    }

    public string GetShapeField()
    {
        return FeatureClassDefinition.GetShapeField();
    }

    public ArcGIS.Core.Geometry.SpatialReference GetSpatialReference()
    {
        return FeatureClassDefinition.GetSpatialReference();
    }

    public ArcGIS.Core.Geometry.GeometryType GetShapeType()
    {
        return FeatureClassDefinition.GetShapeType();
    }
}
