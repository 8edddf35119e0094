// Stands in for the esri field and geometry type enumerations in ArcGIS.Core.CIM of the ArcGIS Pro SDK.
namespace ArcGIS.Core.CIM
{
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0,
        esriFieldTypeInteger = 1,
        esriFieldTypeDouble = 3,
        esriFieldTypeString = 4,
        esriFieldTypeDate = 5,
        esriFieldTypeBlob = 8,
        esriFieldTypeBigInteger = 13,
    }

    public enum esriGeometryType
    {
        esriGeometryNull = 0,
        esriGeometryPoint = 1,
        esriGeometryMultipoint = 2,
        esriGeometryPolyline = 3,
        esriGeometryPolygon = 4,
        esriGeometryMultiPatch = 9,
    }
}
