/*
 * Opens a raster dataset from a file in a folder through a file system datastore. It also gathers
 * a raster's properties into one object, which the tile reader and writer use for sizes and types.
 */
using ArcGIS.Core.Data.Raster;
using System;

namespace FogProModule.Common.RasterProcessing;

internal static class RasterDatasetHelper
{
  public static RasterDataset GetRasterDatasetFromTifFile(string rasterDirectory, string fileName)
  {
    // The folder path must form a valid absolute Uri, otherwise the Uri constructor throws.
    var fileSystemConnectionPath = new ArcGIS.Core.Data.FileSystemConnectionPath(new Uri(rasterDirectory),
      ArcGIS.Core.Data.FileSystemDatastoreType.Raster);
    var datastore = new ArcGIS.Core.Data.FileSystemDatastore(fileSystemConnectionPath);
    return datastore.OpenDataset<RasterDataset>(fileName);
  }

  public static FogProRasterProperties GetRasterProperties(Raster raster)
  {
    // Cell size comes from GetMeanCellSize, with Item1 for X and Item2 for Y.
    FogProRasterProperties rasterProperties = new()
    {
      Width = raster.GetWidth(),
      Height = raster.GetHeight(),
      SpatialReference = raster.GetSpatialReference(),
      Extent = raster.GetExtent(),
      NoDataValue = raster.GetNoDataValue(),
      RasterPixelType = raster.GetPixelType(),
      CellSizeX = raster.GetMeanCellSize().Item1,
      CellSizeY = raster.GetMeanCellSize().Item2
    };

    return rasterProperties;
  }
}
