using Thiessen.CoreGeometry;

namespace Thiessen.Construction.Components;

/// <summary>
/// A parent id with the geometry representing its line.
/// </summary>
public class ThiessenLineBinding : IThiessenLineBinding
{
    public ThiessenLineBinding(int id)
    {
        Id = id;
    }

    public int Id { get; }

    public IEngineGeometry Shape { get; set; }
}
