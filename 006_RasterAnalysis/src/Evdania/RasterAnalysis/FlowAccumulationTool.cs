/*
 * Computes D8 flow accumulation, where each cell gets one plus the totals of every cell that
 * drains into it. A private context copies the directions into a flat row-major array and counts
 * inflowing neighbors per cell. It then queues the cells with no inflow and processes the queue in
 * topological order. Each dequeued cell passes its total downstream, and the receiver is queued
 * once its last contributor is done. The context calls must run in this order, because each step
 * reads buffers filled by the step before. Cells on a cycle never reach zero in-degree and keep
 * only the partial sums they received.
 */
using System.Collections.Generic;

namespace Evdania.RasterAnalysis
{
    public class FlowAccumulationTool
    {
        public IRasterValueProvider<int> ComputeFlowAccumulation(IRasterValueProvider<byte> flowDirection)
        {
            var context = new AccumulationContext(flowDirection);

            context.InitializeBuffers(flowDirection);
            context.CalculateInDegrees();

            var queue = context.FindSourceCells();

            context.PropagateFlow(queue);

            var result = new RasterMatrix<int>(context.Width, context.Height);

            for (int y = 0; y < context.Height; y++)
            {
                int rowOffset = y * context.Width;
                for (int x = 0; x < context.Width; x++)
                {
                    // The flat index y * Width + x matches the layout used while the buffers were
                    // filled.
                    result[x, y] = context.AccValues[rowOffset + x];
                }
            }

            return result;
        }
        
        private class AccumulationContext
        {
            private readonly byte[] _dirArray;
            private readonly int[] _offsetLookup;

            public int Width { get; }
            public int Height { get; }
            public int TotalCells { get; }
            public int[] AccValues { get; }
            public int[] InDegree { get; }

            public AccumulationContext(IRasterValueProvider<byte> raster)
            {
                Width = raster.Width;
                Height = raster.Height;
                TotalCells = Width * Height;
                AccValues = new int[TotalCells];
                InDegree = new int[TotalCells];
                _dirArray = new byte[TotalCells];
                // The lookup is built after Width is set, because the flat offsets depend on it.
                _offsetLookup = InitializeOffsetLookup();
            }

            public void InitializeBuffers(IRasterValueProvider<byte> flowDirection)
            {
                for (int y = 0; y < Height; y++)
                {
                    int rowOffset = y * Width;
                    for (int x = 0; x < Width; x++)
                    {
                        int idx = rowOffset + x;
                        // Each cell counts itself once, so a cell with no inflow ends with 1.
                        AccValues[idx] = 1; 
                        _dirArray[idx] = flowDirection[x, y];
                    }
                }
            }

            public void CalculateInDegrees()
            {
                for (int i = 0; i < TotalCells; i++)
                {
                    byte dir = _dirArray[i];
                    if (IsValidDirection(dir, out int offset))
                    {
                        int targetIdx = i + offset;
                        if (IsWithinBounds(i, targetIdx))
                        {
                            // A cell that flows off the raster or has no valid direction adds to
                            // no one's in-degree.
                            InDegree[targetIdx]++;
                        }
                    }
                }
            }

            public Queue<int> FindSourceCells()
            {
                var queue = new Queue<int>(TotalCells / 4);
                for (int i = 0; i < TotalCells; i++)
                {
                    if (InDegree[i] == 0) 
                    {
                        queue.Enqueue(i);
                    } 
                }
                return queue;
            }

            public void PropagateFlow(Queue<int> queue)
            {
                while (queue.Count > 0)
                {
                    int currentIdx = queue.Dequeue();
                    byte dir = _dirArray[currentIdx];

                    if (IsValidDirection(dir, out int offset))
                    {
                        int targetIdx = currentIdx + offset;

                        if (IsWithinBounds(currentIdx, targetIdx))
                        {
                            // Example: two sources, each with 1, draining into a cell that holds 1
                            // give that cell 3 once both are dequeued.
                            AccValues[targetIdx] += AccValues[currentIdx];
                            InDegree[targetIdx]--;

                            // A cell is queued only after all its contributors have added to it,
                            // so it is passed downstream exactly once, with its final total.
                            if (InDegree[targetIdx] == 0)
                            {
                                queue.Enqueue(targetIdx);
                            }
                        }
                    }
                }
            }

            private bool IsValidDirection(byte dir, out int offset)
            {
                offset = 0;
                // Codes of 0 or above 128 mean no flow. In-range codes that are not directions
                // have a 0 lookup entry and are rejected by the offset check.
                if (dir == 0 || dir > 128) return false;
                offset = _offsetLookup[dir];
                return offset != 0;
            }
            
            private bool IsWithinBounds(int sourceIdx, int targetIdx)
            {
                // A negative index gives a negative remainder and fails; a horizontal step off the
                // left or right edge wraps to the next row, so column adjacency is compared too.
                int tx = targetIdx % Width;
                int ty = targetIdx / Width;
                return tx >= 0 && tx < Width && ty >= 0 && ty < Height && System.Math.Abs(sourceIdx % Width - tx) <= 1;
            }
            
            private int[] InitializeOffsetLookup()
            {
                // The array has 129 entries so that code 128 can index it directly.
                var lookup = new int[129]; 
                foreach (var dirEnum in FlowDirectionExtensions.AllDirections)
                {
                    var offset = dirEnum.GetOffset();
                    // Converts the (X, Y) step into a flat offset. Example: with Width 100,
                    // SouthWest (-1, 1) becomes 99.
                    lookup[(byte)dirEnum] = (offset.Y * Width) + offset.X;
                }
                return lookup;
            }
        }
    }
}
