namespace FogProModule.Conversion;

/// <summary>
/// Conversions between the units of the geometry (metres) and those of the model.
/// </summary>
internal static class UnitConversions
{
    private const double SquareMetersPerHectare = 10000.0;

    public static double SquareMetersToHectares(double squareMeters)
    {
        return squareMeters / SquareMetersPerHectare;
    }
}
