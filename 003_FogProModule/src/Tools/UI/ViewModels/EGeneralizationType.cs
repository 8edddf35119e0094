/*
 * Chooses between aggregating buildings and repairing breakline topology as generalization.
 */
namespace FogProModule.Tools.UI.ViewModels
{
    public enum EGeneralizationType
    {
        AggregateBuildings,
        RepairBreaklineTopology
    }
}
