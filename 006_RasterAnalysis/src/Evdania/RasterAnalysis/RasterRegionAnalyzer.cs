/*
 * Collects the cells that reach the threshold into RasterRegion objects with a stack-based flood
 * fill, taking the neighbour offsets from FlowDirectionExtensions.AllDirections. A single visited
 * array is shared by the whole scan, so a cell claimed by one region is never claimed by another.
 */
using System.Collections.Generic;

namespace Evdania.RasterAnalysis
{
    public static class RasterRegionAnalyzer
    {
        /// <summary>
        /// Groups the cells with a value of at least <paramref name="threshold"/> into regions of
        /// 8-connected cells, in the row-major order of each region's first cell. No-data cells
        /// belong to no region.
        /// </summary>
        public static List<RasterRegion> ExtractAllRegions(IRasterValueProvider raster, double threshold)
        {
            var width = raster.Width;
            var height = raster.Height;
            // Indexed as y * width + x, the same row-major layout RasterMatrix uses.
            var visited = new bool[width * height];
            var regions = new List<RasterRegion>();
            var stack = new Stack<GridPosition>();

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    // This is written as !(>=) rather than <, because a null cell makes both
                    // comparisons false; the negated form skips no-data cells as well as low ones.
                    if (visited[y * width + x] || !(raster[x, y] >= threshold)) continue;

                    var region = new RasterRegion();
                    // Cells are marked when pushed, not when popped, so no cell is pushed twice or
                    // added to a region twice.
                    visited[y * width + x] = true;
                    stack.Push(new GridPosition(x, y));

                    while (stack.Count > 0)
                    {
                        var pixel = stack.Pop();
                        // Value cannot be null here, since only cells that passed the >= test are
                        // ever pushed.
                        region.Add(pixel, raster[pixel.X, pixel.Y].Value);

                        foreach (var direction in FlowDirectionExtensions.AllDirections)
                        {
                            var offset = direction.GetOffset();
                            var nx = pixel.X + offset.X;
                            var ny = pixel.Y + offset.Y;
                            if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
                            // With threshold 1, cells (0,0)=2 and (1,1)=1.5 touch only diagonally,
                            // yet they form one region: Accumulated 3.5, Max 2.
                            if (visited[ny * width + nx] || !(raster[nx, ny] >= threshold)) continue;

                            visited[ny * width + nx] = true;
                            stack.Push(new GridPosition(nx, ny));
                        }
                    }

                    regions.Add(region);
                }
            }

            return regions;
        }
    }
}
