namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// An in-memory raster stored row by row.
    /// </summary>
    public class RasterMatrix<T> : IRasterValueProvider<T>
    {
        private readonly T[] _values;

        public RasterMatrix(int width, int height)
        {
            Width = width;
            Height = height;
            _values = new T[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        public T this[int x, int y]
        {
            get => _values[y * Width + x];
            set => _values[y * Width + x] = value;
        }
    }

    /// <summary>
    /// An in-memory raster of nullable doubles; null cells are no-data.
    /// </summary>
    public class RasterMatrix : RasterMatrix<double?>, IRasterValueProvider
    {
        public RasterMatrix(int width, int height) : base(width, height)
        {
        }
    }
}
