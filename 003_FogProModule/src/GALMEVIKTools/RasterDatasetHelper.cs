/*
 * Opens a raster dataset by file name from a folder through a file-system datastore, and takes a
 * snapshot of a raster's size, spatial reference, extent, NoData value and pixel type.
 * RasterReader and RasterWriter use this snapshot to size their arrays and tile their cursors.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;

namespace FogProModule.GALMEVIKTools;

internal static class RasterDatasetHelper
{
    public static RasterDataset GetRasterDatasetFromTifFile(string rasterDirectory, string fileName)
    {
        // The Uri constructor needs the directory string to be an absolute URI, and fileName is
        // looked up inside that folder.
        return new FileSystemDatastore(new FileSystemConnectionPath(new Uri(rasterDirectory), FileSystemDatastoreType.Raster)).OpenDataset<RasterDataset>(fileName);
    }

    public static RasterProperties GetRasterProperties(Raster raster)
    {
        return new RasterProperties
        {
            Width = raster.GetWidth(),
            Height = raster.GetHeight(),
            SpatialReference = raster.GetSpatialReference(),
            Extent = raster.GetExtent(),
            NoDataValue = raster.GetNoDataValue(),
            RasterPixelType = raster.GetPixelType()
        };
    }
}

internal class RasterProperties
{
    public int Height { get; set; }
    public int Width { get; set; }
    public SpatialReference SpatialReference { get; set; }
    public Envelope Extent { get; set; }
    public object NoDataValue { get; set; }
    public RasterPixelType RasterPixelType { get; set; }
}
