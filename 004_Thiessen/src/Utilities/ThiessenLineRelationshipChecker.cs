using Thiessen.CoreGeometry;
using Thiessen.Definition;

namespace Thiessen.Utilities;

/// <summary>
/// Two lines overlap when either runs within Tolerance of the other for at least half its length;
/// they cross when they meet anywhere but at a common end point.
/// </summary>
public class ThiessenLineRelationshipChecker : IThiessenLineRelationshipChecker
{
    public double Tolerance { get; set; }

    public ILineRelationship GetPolylineRelationship(IThiessenLine newThiessenLine, IThiessenLine existingThiessenLine, ILineProperties lineProperties)
    {
        IEnginePolyline newPolyline = newThiessenLine.Polyline;
        IEnginePolyline existingPolyline = existingThiessenLine.Polyline;
        bool overlap = existingPolyline.Buffer(Tolerance).IsStrongOverlapping(newPolyline) ||
                       newPolyline.Buffer(Tolerance).IsStrongOverlapping(existingPolyline);
        return new LineRelationship
        {
            Overlap = overlap,
            Cross = !overlap && newPolyline.IsCrossingPolyline(existingPolyline)
        };
    }
}
