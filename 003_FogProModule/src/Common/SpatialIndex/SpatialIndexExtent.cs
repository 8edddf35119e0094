/*
 * Inclusive rectangle of grid cells. AllIndexCells lists every pair with X outer and Y inner, so
 * From (1, 2) to (2, 3) yields (1,2), (1,3), (2,2), (2,3).
 */
using System.Collections.Generic;

namespace FogProModule.Common.SpatialIndex
{
  internal class SpatialIndexExtent
  {
    public IndexPair From { private get; set; }
    public IndexPair To { private get; set; }

    public IEnumerable<IndexPair> AllIndexCells()
    {
      for (var xCoordIndex = From.X; xCoordIndex <= To.X; xCoordIndex++)
      {
        for (var yCoordIndex = From.Y; yCoordIndex <= To.Y; yCoordIndex++)
        {
          yield return new IndexPair(xCoordIndex, yCoordIndex);
        }
      }
    }
  }
}
