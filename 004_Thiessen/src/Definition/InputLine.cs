using Thiessen.CoreGeometry;

namespace Thiessen.Definition;

/// <summary>
/// A line handed to the builder with the id its polygon is returned under.
/// </summary>
public class InputLine
{
    public InputLine(int id, IEnginePolyline polyline)
    {
        Id = id;
        Polyline = polyline;
    }

    public int Id { get; }

    public IEnginePolyline Polyline { get; }
}
