/*
 * Describes a line segment by its two end points, stored in a fixed order, so that segments can be
 * compared and hashed at a given resolution.
 */
using System;

namespace FogProModule.Tools;

public class SimpleSegmentDefinition
{
    public SimpleSegmentDefinition(double x1, double y1, double x2, double y2, double resolution)
    {
        X1 = x1;
        Y1 = y1;
        X2 = x2;
        Y2 = y2;
        // A zero or negative resolution falls back to 0.0001, so the divisions in the rounded
        // properties never divide by zero.
        Resolution = resolution > double.Epsilon
                         ? resolution
                         : 0.0001;

        //Assures, that a connection between two segments is always the same, regardless of the segment specification.
        bool isInNormalOrder = true;
        // Example at resolution 1: (3,5)-(1,2) gives X1Long 3 > X2Long 1, so the ends swap to
        // (1,2)-(3,5). It then equals the same segment given the other way round.
        if (X1Long > X2Long)
        {
            isInNormalOrder = false;
        }
        else if (X2Long == X1Long)
        {
            isInNormalOrder = Y2Long > Y1Long;
        }


        if (!isInNormalOrder)
        {
            double tempX = X1;
            double tempY = Y1;
            X1 = X2;
            Y1 = Y2;
            X2 = tempX;
            Y2 = tempY;
        }
    }

    public double X1 { get; }
    public double Y1 { get; }
    public double X2 { get; }
    public double Y2 { get; }
    public double Resolution { get; }
    /// <summary>
    /// Math.Round with no mode rounds halves to even, so at resolution 1 a value of 2.5 becomes 2
    /// and 3.5 becomes 4.
    /// </summary>
    private long X1Long => (long)Math.Round(X1 / Resolution, 0);
    private long Y1Long => (long)Math.Round(Y1 / Resolution, 0);
    private long X2Long => (long)Math.Round(X2 / Resolution, 0);
    private long Y2Long => (long)Math.Round(Y2 / Resolution, 0);

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        var other = (SimpleSegmentDefinition)obj;
        return X1Long == other.X1Long &&
               Y1Long == other.Y1Long &&
               X2Long == other.X2Long &&
               Y2Long == other.Y2Long;
    }


    public override int GetHashCode()
    {
        return $"{X1Long},{Y1Long},{X2Long},{Y2Long}".GetHashCode();
    }
}
