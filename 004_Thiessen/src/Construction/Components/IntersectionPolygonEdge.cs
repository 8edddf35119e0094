namespace Thiessen.Construction.Components;

/// <summary>
/// Copy of an edge shared by two rings, with its index in each.
/// </summary>
public class IntersectionPolygonEdge : ThiessenPolygonEdge, IIntersectionPolygonEdge
{
    public IntersectionPolygonEdge(IThiessenPolygonEdge edge)
    {
        Start = edge.Start;
        End = edge.End;
    }

    public int FirstPolygonIndex { get; set; }

    public int SecondPolygonIndex { get; set; }
}
