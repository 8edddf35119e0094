/*
 * Extends a table definition with the shape field name, the spatial reference and the geometry
 * type.
 */
using ArcGIS.Core.Geometry;

namespace FogProModule.ProxyInterfaces
{
    public interface IFeatureClassDefinition : ITableDefinition
    {
        string GetShapeField();

        SpatialReference GetSpatialReference();

        GeometryType GetShapeType();
    }
}
