/*
 * Holds the block of grid cells an extent covers and lists every cell in it, so a line can be
 * filed under each one.
 */
using System.Collections.Generic;

namespace Thiessen.Utilities;

public class ThiessenSpatialIndexExtent
{
    public ThiessenIndexPair From { get; set; }
    public ThiessenIndexPair To { get; set; }

    /// <summary>
    /// Enumerates column by column and includes both bounds.
    /// </summary>
    public IEnumerable<ThiessenIndexPair> AllIndexCells()
    {
        // From (0,0) to (1,2) yields six cells; if From lies beyond To on either axis, nothing is
        // yielded.
        for (int x = From.X; x <= To.X; x++)
        {
            for (int y = From.Y; y <= To.Y; y++)
            {
                yield return new ThiessenIndexPair(x, y);
            }
        }
    }
}
