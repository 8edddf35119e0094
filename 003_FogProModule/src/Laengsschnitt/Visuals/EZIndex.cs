namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// Enum for the elements' z-index.
    /// </summary>
    public enum EZIndex
    {
        /// <summary>
        /// Places an element behind or in front of the others regardless of drawing order.
        /// </summary>
        ForceBackground,
        ForceForeground,
        Unspecified,
    }
}
