namespace Thiessen.Topology
{
    /// <summary>
    /// Areas a merge could not give to any polygon.
    /// </summary>
    public class ThiessenUnresolvedAreas
    {
    }
}
