using System.Collections.Generic;

namespace Evdania.RasterAnalysis
{
    public class WatershedTool
    {
        /// <summary>
        /// Marks every cell with the id of the first outlet its D8 flow path reaches; an outlet
        /// cell carries its own id. Cells whose path leaves the raster, ends in a sink or runs in a
        /// cycle without meeting an outlet get 0.
        /// </summary>
        public IRasterValueProvider<int> ComputeWatersheds(IRasterValueProvider<byte> flowDirections,
            List<GridPositionWidthId> outlets)
        {
            var width = flowDirections.Width;
            var height = flowDirections.Height;
            // 0 = not yet known, -1 = drains to no outlet, else the outlet id.
            var labels = new int[width * height];
            var onPath = new bool[width * height];

            foreach (var outlet in outlets)
            {
                labels[outlet.Position.Y * width + outlet.Position.X] = outlet.Id;
            }

            var path = new List<int>();
            for (var start = 0; start < labels.Length; start++)
            {
                var current = start;
                var label = 0;
                path.Clear();

                while (label == 0)
                {
                    if (labels[current] != 0)
                    {
                        label = labels[current];
                        break;
                    }

                    if (onPath[current])
                    {
                        label = -1;
                        break;
                    }

                    onPath[current] = true;
                    path.Add(current);

                    var direction = (FlowDirection)flowDirections[current % width, current / width];
                    var offset = direction.GetOffset();
                    var nx = current % width + offset.X;
                    var ny = current / width + offset.Y;
                    if (direction == FlowDirection.None || (offset.X == 0 && offset.Y == 0) ||
                        nx < 0 || ny < 0 || nx >= width || ny >= height)
                    {
                        label = -1;
                        break;
                    }

                    current = ny * width + nx;
                }

                foreach (var cell in path)
                {
                    labels[cell] = label;
                    onPath[cell] = false;
                }
            }

            var result = new RasterMatrix<int>(width, height);
            for (var i = 0; i < labels.Length; i++)
            {
                result[i % width, i / width] = labels[i] > 0 ? labels[i] : 0;
            }

            return result;
        }
    }
}
