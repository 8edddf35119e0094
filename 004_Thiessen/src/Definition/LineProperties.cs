namespace Thiessen.Definition;

/// <summary>
/// Flags of one analysed line.
/// </summary>
public class LineProperties : ILineProperties
{
    public bool IsSingleLineSegment { get; set; }
    public bool ContainsLinesOnly { get; set; }
    public bool IsWithinCalculationScope { get; set; }
}
