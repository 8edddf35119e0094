using System;

namespace FogProModule.Common.SpatialIndex
{
  /// <summary>
  /// Cell of the spatial index grid. A fractional position falls into the cell below it, also for
  /// negative positions (-0.5 gives cell -1).
  /// </summary>
  internal readonly record struct IndexPair(int X, int Y)
  {
    public IndexPair(double x, double y) : this((int)Math.Floor(x), (int)Math.Floor(y))
    {
    }
  }
}
