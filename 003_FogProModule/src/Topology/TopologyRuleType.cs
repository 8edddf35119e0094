/*
 * Names two area topology rules, no overlap and no gap, plus None.
 */
namespace FogProModule.Topology
{
    public enum TopologyRuleType
    {
        None,
        AreaNoOverlap,
        AreaNoGap,
    }
}
