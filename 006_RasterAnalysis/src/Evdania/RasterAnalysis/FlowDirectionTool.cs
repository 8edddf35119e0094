using System.Threading.Tasks;

namespace Evdania.RasterAnalysis
{
    public class FlowDirectionTool
    {
        /// <summary>
        /// D8 steepest descent: each cell points to the neighbour with the largest drop per
        /// distance. No-data cells, and cells without a lower neighbour (the outlets on the border
        /// or next to no-data that FillDepressionTool leaves at their elevation), get None, so flow
        /// never points off the raster or into no-data.
        /// </summary>
        public IRasterValueProvider<byte> ComputeFlowDirection(IRasterValueProvider surface)
        {
            var width = surface.Width;
            var height = surface.Height;
            var result = new RasterMatrix<byte>(width, height);

            Parallel.For(0, height, y =>
            {
                for (var x = 0; x < width; x++)
                {
                    result[x, y] = (byte)SteepestDescent(surface, x, y);
                }
            });

            return result;
        }

        private static FlowDirection SteepestDescent(IRasterValueProvider surface, int x, int y)
        {
            var center = surface[x, y];
            if (center is null) return FlowDirection.None;

            var best = FlowDirection.None;
            var bestSlope = 0.0;

            foreach (var direction in FlowDirectionExtensions.AllDirections)
            {
                var offset = direction.GetOffset();
                var nx = x + offset.X;
                var ny = y + offset.Y;
                if (nx < 0 || ny < 0 || nx >= surface.Width || ny >= surface.Height) continue;

                var neighbor = surface[nx, ny];
                if (neighbor is null) continue;

                var slope = (center.Value - neighbor.Value) / direction.GetDistance();
                if (slope > bestSlope)
                {
                    bestSlope = slope;
                    best = direction;
                }
            }

            return best;
        }
    }
}
