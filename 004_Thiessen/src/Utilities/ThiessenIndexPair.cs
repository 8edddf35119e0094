using System;

namespace Thiessen.Utilities;

/// <summary>
/// Cell of the spatial index grid; fractional positions fall into the cell below them.
/// </summary>
public readonly record struct ThiessenIndexPair(int X, int Y)
{
    public ThiessenIndexPair(double x, double y) : this((int)Math.Floor(x), (int)Math.Floor(y))
    {
    }
}
