/*
 * Simplifies a coordinate sequence with the Douglas-Peucker method. The public overload marks the
 * indexes to keep, and the private overload recursively keeps the point farthest from the current
 * chord while its distance exceeds the tolerance. The kept points are returned in their input
 * order. All distances are compared squared, so the tolerance is squared once up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace FogProModule.Tools;

public static class DouglasPeucker
{
    public static Coordinate[] DouglasPeuckerReduction(Coordinate[] points, double tolerance, HashSet<Coordinate> pointsToConserve = default)
    {
        int firstPoint = 0; 
        int lastPoint = points.Length - 1;

        HashSet<int> pointIndexesToKeep = new HashSet<int>()
        {
            firstPoint,
            lastPoint
        };

        // Coordinates equal to any of pointsToConserve keep their index regardless of their
        // distance.
        if (pointsToConserve != null && pointsToConserve.Any())
        {
            for (int i = 0; i < points.Length; i++)
            {
                Coordinate coordinate = points[i];
                if (pointsToConserve.Contains(coordinate))
                    pointIndexesToKeep.Add(i);
            }
        }
        
        // For a closed ring A, B, C, A the end steps back to C, which is kept, so the recursion
        // works on a chord between distinct points; if all points are equal, the loop runs down to
        // -1 and every point is kept, and an empty array yields an empty result.
        while (lastPoint >= 0 && points[firstPoint].Equals(points[lastPoint]))
        {
            lastPoint -= 1;
            pointIndexesToKeep.Add(lastPoint);
        }

        DouglasPeuckerReduction(points,
            firstPoint, lastPoint, tolerance * tolerance, ref pointIndexesToKeep);


        List<Coordinate> returnPoints = new List<Coordinate>();

        for (int i = 0; i < points.Length; i++)
        {
            if (pointIndexesToKeep.Contains(i))
            {
                returnPoints.Add(points[i]);
            }
        }

        return returnPoints.ToArray();
    }

    private static void DouglasPeuckerReduction(Coordinate[] points,
        int firstPoint,
        int lastPoint,
        double squareTolerance,
        ref HashSet<int> pointIndexesToKeep)
    {
        double maxDistanceSquare = 0;
        int indexFarthest = 0;

        for (int i = (firstPoint + 1); i < lastPoint; i++)
        {
            Coordinate point1 = points[firstPoint];
            Coordinate point2 = points[lastPoint];
            // When the chord ends nearly coincide, the perpendicular distance would divide by an
            // almost zero base, so the plain distance to the first point is used instead.
            double squareDistance =  GetSquareDistance(point1, point2) < squareTolerance / 10 ? 
                GetSquareDistance(point1, points[i]) : PerpendicularSquareDistance(point1, point2, points[i]);

            if (squareDistance > maxDistanceSquare)
            {
                maxDistanceSquare = squareDistance;
                indexFarthest = i;
            }
        }

        // indexFarthest stays 0 when there is no inner point or no inner point lies farther than
        // 0.
        if (maxDistanceSquare > squareTolerance && indexFarthest != 0)
        {
            //Add the largest point that exceeds the tolerance
            pointIndexesToKeep.Add(indexFarthest);

            DouglasPeuckerReduction(points, firstPoint,
                indexFarthest, squareTolerance, ref pointIndexesToKeep);
            DouglasPeuckerReduction(points, indexFarthest, lastPoint,
                squareTolerance, ref pointIndexesToKeep);
        }
    }

    private static double PerpendicularSquareDistance(Coordinate point1, Coordinate point2, Coordinate point)
    {
        //Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
        //Base = v((x1-x2)²+(x1-x2)²)                               *Base of Triangle*
        //Area = .5*Base*H                                          *Solve for height
        //Height = Area/.5/Base

        double area = Math.Abs(.5 * (point1.X * point2.Y + point2.X * point.Y + point.X * point1.Y - point2.X * point1.Y - point.X * point2.Y - point1.X * point.Y));
        double baseLength = Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2);

        // Returns the squared height 4A²/b², where baseLength is already the squared base; for
        // (0,0), (2,0) and (1,1), A = 1 and b² = 4, giving 1.
        return area * area / baseLength * 4;
    }

        private static double GetSquareDistance(Coordinate point1, Coordinate point2)
        {
            double x = point1.X - point2.X;
            double y = point1.Y - point2.Y;

            return x * x + y * y;
        }
}
