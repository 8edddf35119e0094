namespace Thiessen.Definition;

/// <summary>
/// How a new line relates to an existing one.
/// </summary>
public class LineRelationship : ILineRelationship
{
    public bool Overlap { get; set; }
    public bool Cross { get; set; }
}
