using System.Collections.Generic;
using System.Linq;
using Thiessen.CoreGeometry;

namespace Thiessen.Utilities;

/// <summary>
/// Finds where two lines cross. Points within Tolerance of an end point of both lines are their
/// shared node, not a crossing.
/// </summary>
public class ThiessenLinesIntersectionLocator
{
    public double Tolerance { get; set; }

    public IEnumerable<IEnginePoint> FindCrossingPoint(IThiessenLine firstLine, IThiessenLine secondLine)
    {
        IEnumerable<IEnginePoint> crossingPoints = firstLine.Polyline.GetCrossingPoints(secondLine.Polyline);
        if (crossingPoints == null)
        {
            return [];
        }

        return crossingPoints.Where(point => !(IsEndPoint(firstLine.Polyline, point) && IsEndPoint(secondLine.Polyline, point))).ToList();
    }

    private bool IsEndPoint(IEnginePolyline polyline, IEnginePoint point)
    {
        return IsNear(polyline.FromPoint, point) || IsNear(polyline.ToPoint, point);
    }

    private bool IsNear(IEnginePoint first, IEnginePoint second)
    {
        double dx = first.X - second.X;
        double dy = first.Y - second.Y;
        return dx * dx + dy * dy <= Tolerance * Tolerance;
    }
}
