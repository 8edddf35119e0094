/*
 * Snapshot of a raster's pixel size, georeferencing, no-data value, pixel type and mean cell size,
 * set once through init setters.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data.Raster;

namespace FogProModule.Common.RasterProcessing;

internal class FogProRasterProperties
{
  public int Height { get; init; }
  public int Width { get; init; }
  public SpatialReference SpatialReference { get; init; }
  public object NoDataValue { get; init; }
  public RasterPixelType RasterPixelType { get; init; }
  public Envelope Extent { get; init; }
  public double CellSizeX { get; init; }
  public double CellSizeY { get; init; }
}
