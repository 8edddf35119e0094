namespace Thiessen.Definition;

/// <summary>
/// Line options with cancel check and progress bar. Tolerance starts unset (NaN), DiagramScale and
/// the message start unset (0, null) until given or defaulted.
/// </summary>
public class ExtendedThiessenForLineConstructionOptions : IThiessenForLineConstructionOptions
{
    public const double DefaultTolerance = 0.1;
    public const double DefaultDiagramScale = 500;
    public const string DefaultProgressTemplateMessage = "{0} / {1}";

    public double Tolerance { get; set; } = double.NaN;

    public double DiagramScale { get; set; }

    public string ProgressTemplateMessage { get; set; }

    public IUserCancelValidator UserCancelValidator { get; set; }

    public IThiessenProgressBar AuxiliaryProgressBar { get; set; }

    /// <summary>
    /// Cancel check and progress bar are copied too when the other options carry them.
    /// </summary>
    public void AssignFrom(ISimplifiedThiessenForLineConstructionOptions otherOptions)
    {
        Tolerance = otherOptions.Tolerance;
        DiagramScale = otherOptions.DiagramScale;
        ProgressTemplateMessage = otherOptions.ProgressTemplateMessage;
        if (otherOptions is IThiessenForLineConstructionOptions fullOptions)
        {
            UserCancelValidator = fullOptions.UserCancelValidator;
            AuxiliaryProgressBar = fullOptions.AuxiliaryProgressBar;
        }
    }

    public void InitializeMissingItemsWithDefaults()
    {
        if (double.IsNaN(Tolerance))
        {
            Tolerance = DefaultTolerance;
        }

        if (!(DiagramScale >= 1))
        {
            DiagramScale = DefaultDiagramScale;
        }

        ProgressTemplateMessage ??= DefaultProgressTemplateMessage;
    }
}
