namespace FogProModule.SelectionTools
{
    /// <summary>
    /// Result of one step of the route selection, as RouteSelector.PerformStepAsync returns it.
    /// </summary>
    internal enum StepType
    {
        Deselect = -1,
        None = 0,
        Select = 1
    }
}
