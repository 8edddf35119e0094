using System.Collections.Generic;

namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// A connected group of cells whose values reach a threshold.
    /// </summary>
    public class RasterRegion
    {
        private readonly List<GridPosition> _pixels = new List<GridPosition>();

        /// <summary>Largest cell value in the region.</summary>
        public double Max { get; private set; } = double.MinValue;

        public int TotalPixelCount => _pixels.Count;

        /// <summary>Sum of the cell values, e.g. depth times cell count gives volume per cell area.</summary>
        public double Accumulated { get; private set; }

        public IEnumerable<GridPosition> AllPixels => _pixels;

        internal void Add(GridPosition pixel, double value)
        {
            _pixels.Add(pixel);
            Accumulated += value;
            if (value > Max) Max = value;
        }
    }
}
