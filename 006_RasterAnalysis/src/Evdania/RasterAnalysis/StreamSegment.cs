using System.Collections.Generic;

namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// A stretch of the flow network from a source or confluence to the next confluence or exit.
    /// </summary>
    public class StreamSegment
    {
        public int Id { get; set; }

        public List<GridPosition> PixelCoordinates { get; } = new List<GridPosition>();

        public bool EndsAtConfluence { get; set; }

        public bool EndsAtBorder { get; set; }

        /// <summary>
        /// Flow accumulation (in cells) at the segment's last own cell.
        /// </summary>
        public int FinalAccumulation { get; set; }
    }
}
