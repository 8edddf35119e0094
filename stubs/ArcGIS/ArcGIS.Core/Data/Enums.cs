// Stands in for the data enumerations of the ArcGIS Pro SDK (ArcGIS.Core.Data.FieldType, SpatialRelationship, FileSystemDatastoreType).
namespace ArcGIS.Core.Data
{
    public enum FieldType
    {
        SmallInteger = 0,
        Integer = 1,
        Single = 2,
        Double = 3,
        String = 4,
        Date = 5,
        OID = 6,
        Geometry = 7,
        Blob = 8,
        BigInteger = 13,
    }

    public enum SpatialRelationship
    {
        Intersects = 1,
        Contains = 7,
    }

    public enum FileSystemDatastoreType
    {
        Shapefile = 0,
        Raster = 1,
    }
}
