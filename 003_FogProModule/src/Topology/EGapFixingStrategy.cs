/*
 * Picks how gaps are closed, by the longest edge or by priority.
 */
namespace FogProModule.Topology
{
    public enum EGapFixingStrategy
    {
        LongestEdge,
        ByPriority
    }
}
