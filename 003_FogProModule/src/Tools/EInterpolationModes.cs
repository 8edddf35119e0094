/*
 * Chooses between interpolating from first to last, filling missing values from existing ones, or
 * setting pipe slope.
 */
namespace FogProModule.Tools
{
    public enum EInterpolationModes
    {
        BeetweenFirstAndLast,
        MissingValuesFromExistingValues,
        SetPipeSlope
    }
}
