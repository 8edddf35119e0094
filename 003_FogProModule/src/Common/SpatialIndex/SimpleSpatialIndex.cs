/*
 * Grid index that maps square cells of a fixed edge length, 100 by default, to the items whose
 * envelopes reach them. The first item added fixes the grid origin. AddGeometry registers each
 * item in every cell covered by the envelopes it reports. Queries collect the items of the cells
 * they touch, so results are candidates by cell, not exact intersections.
 */
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace FogProModule.Common.SpatialIndex
{
  /// <summary>
  /// A spatial tree using a uniformly distributed raster internally.  This class only allows for constant (positive) datasets
  /// to be used, but allows for efficient queries on a spatial structure.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  internal class SimpleSpatialIndex<T> where T : IExtentProvider
  {
    public SimpleSpatialIndex() : this(100.0)
    {

    }
    public SimpleSpatialIndex(double spatialIndexEdgeLength)
    {
      SpatialIndexEdgeLength = spatialIndexEdgeLength;
      GeometryByExtent = new Dictionary<IndexPair, HashSet<T>>();
      // NaN marks the origin as unset until the first AddGeometry.
      SpatialIndexStartX = double.NaN;
      SpatialIndexStartY = double.NaN;
    }

    private double SpatialIndexEdgeLength { get; set; }
    private double SpatialIndexStartX { get; set; }
    private double SpatialIndexStartY { get; set; }

    private Dictionary<IndexPair, HashSet<T>> GeometryByExtent { get; set; }

    private IndexPair GetIndexPair(Coordinate point)
    {

      // Cell coordinates are distances from the origin in edge lengths. With origin (15, 0) and
      // edge 100, point (265, 40) gives (2.5, 0.4) before IndexPair takes them.
      return new IndexPair((point.X - SpatialIndexStartX) / SpatialIndexEdgeLength,
        (point.Y - SpatialIndexStartY) / SpatialIndexEdgeLength);
    }

    public HashSet<T> GetCellIntersectingGeometries(IndexPair indexCell)
    {
      if (GeometryByExtent.TryGetValue(indexCell, out var geometries))
      {
        // Returns the index's own set, not a copy, so a caller that changes it changes the index.
        return geometries;
      }

      return new HashSet<T>();
    }

    public HashSet<T> GetPotentiallyIntersectingGeometries(Coordinate point)
    {
      var index = GetIndexPair(point);
      return GetCellIntersectingGeometries(index);
    }

    public List<T> GetPotentiallyIntersectingGeometries(Envelope envelope)
    {
      var c1 = new Coordinate(envelope.MinX, envelope.MinY);
      var c2 = new Coordinate(envelope.MaxX, envelope.MaxY);

      var index1 = GetIndexPair(c1);
      var index2 = GetIndexPair(c2);

      // A HashSet drops items found in several cells, so each item appears once in the returned
      // list.
      var polygons = new HashSet<T>();
      for (var xCoordIndex = index1.X; xCoordIndex <= index2.X; xCoordIndex++)
      {
        for (var yCoordIndex = index1.Y; yCoordIndex <= index2.Y; yCoordIndex++)
        {
          var index = new IndexPair(xCoordIndex, yCoordIndex);
          foreach (var polygon in GetCellIntersectingGeometries(index))
          {
            polygons.Add(polygon);
          }
        }
      }

      return polygons.ToList();
    }

    private SpatialIndexExtent GetIndexCoverage(Envelope shapeEnvelope)
    {
      var result = new SpatialIndexExtent()
      {
        From = new IndexPair((shapeEnvelope.MinX - SpatialIndexStartX) / SpatialIndexEdgeLength, (shapeEnvelope.MinY - SpatialIndexStartY) / SpatialIndexEdgeLength),
        To = new IndexPair((shapeEnvelope.MaxX - SpatialIndexStartX) / SpatialIndexEdgeLength, (shapeEnvelope.MaxY - SpatialIndexStartY) / SpatialIndexEdgeLength),
      };

      return result;
    }

    public void AddGeometry(T geometry)
    {
      // Example: a first envelope from 10 to 20 in X sets the origin X to 15, and later items
      // never move it.
      if (double.IsNaN(SpatialIndexStartX) || double.IsNaN(SpatialIndexStartY))
      {
        // Set index start coordinate to mid of first geometries bbox
        SpatialIndexStartX = (geometry.Envelope.MaxX + geometry.Envelope.MinX) / 2;
        SpatialIndexStartY = (geometry.Envelope.MaxY + geometry.Envelope.MinY) / 2;
      }

      // The item supplies the envelopes to register for this edge length, and each envelope is
      // mapped to its covering range of cells.
      var smallEnoughEnvelopes = geometry.GetRepresentingEnvelopes(SpatialIndexEdgeLength);
      foreach (var envelope in smallEnoughEnvelopes)
      {
        var indexArea = GetIndexCoverage(envelope);
        foreach (var index in indexArea.AllIndexCells())
        {
          if (!GeometryByExtent.TryGetValue(index, out var geometries))
          {
            geometries = new HashSet<T>();
            GeometryByExtent[index] = geometries;
          }

          // Set semantics keep an item once per cell even when several of its envelopes cover that
          // cell.
          geometries.Add(geometry);
        }
      }
    }
  }
}
