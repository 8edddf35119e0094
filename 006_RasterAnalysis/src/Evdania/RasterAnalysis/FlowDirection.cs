namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// D8 flow direction codes; None marks a cell without a lower neighbour (an outlet or no-data).
    /// </summary>
    public enum FlowDirection : byte
    {
        None = 0,
        East = 1,
        SouthEast = 2,
        South = 4,
        SouthWest = 8,
        West = 16,
        NorthWest = 32,
        North = 64,
        NorthEast = 128
    }
}
