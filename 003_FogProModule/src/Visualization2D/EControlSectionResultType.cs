/*
 * Chooses whether a control section result shows runoff or runoff volume.
 */
namespace FogProModule.Visualization2D
{
    public enum EControlSectionResultType
    {
        Runoff,
        RunoffVolume
    }
}
