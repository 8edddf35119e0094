/*
 * Picks how overlaps are resolved, using Thiessen or by priority.
 */
namespace FogProModule.Topology
{
    public enum EOverlapFixingStrategy
    {
        Thiessen,
        ByPriority
    }
}
