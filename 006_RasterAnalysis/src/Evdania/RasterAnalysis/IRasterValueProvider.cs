namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// Read access to a raster of cell values; x is the column, y the row (row 0 is the top).
    /// </summary>
    public interface IRasterValueProvider<out T>
    {
        int Width { get; }

        int Height { get; }

        T this[int x, int y] { get; }
    }

    /// <summary>
    /// An elevation or value raster; null cells are no-data.
    /// </summary>
    public interface IRasterValueProvider : IRasterValueProvider<double?>
    {
    }
}
