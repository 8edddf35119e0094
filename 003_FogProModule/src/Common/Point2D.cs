/*
 * A mutable 2D point whose equality compares coordinates and accepts any IPoint2D as the other
 * side.
 */
using System;

namespace FogProModule.Common;

internal class Point2D(double x, double y) : IPoint2D
{
    public Point2D() : this(0, 0)
    {
    }

    public Point2D(IPoint2D point2D) : this(point2D.X, point2D.Y)
    {
    }

    public double X { get; set; } = x;

    public double Y { get; set; } = y;

    public static IPoint2D operator +(Point2D point1, Point2D point2)
    {
        return new Point2D(point1.X + point2.X, point1.Y + point2.Y);
    }

    public static bool operator ==(Point2D point1, Point2D point2)
    {
        // Uses static object.Equals, so two nulls are equal and a single null is unequal before
        // the instance Equals runs.
        return Equals(point1, point2);
    }

    public static bool operator !=(Point2D point1, Point2D point2)
    {
        return !(point1 == point2);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is IPoint2D other))
        {
            return false;
        }

        // The tolerance is double.Epsilon, the smallest positive double, so in practice only
        // identical values match: 1.0 and 1.0000000001 are unequal.
        return (Math.Abs(X - other.X) < double.Epsilon) 
               && (Math.Abs(Y - other.Y) < double.Epsilon);
    }

    public override int GetHashCode()
    {
        // X's hash is multiplied by 397 before the XOR, so swapped coordinates such as (1,2) and
        // (2,1) do not simply cancel to the same value.
        return X.GetHashCode() * 397 ^ Y.GetHashCode();
    }

    public override string ToString()
    {
        return $"X={X}, Y={Y}";
    }
}
