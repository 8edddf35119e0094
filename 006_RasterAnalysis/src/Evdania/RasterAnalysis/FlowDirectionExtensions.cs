/*
 * Gives D8 flow direction codes their grid offset, step length and opposite direction through
 * static tables indexed by the code's byte value. Each table has 129 slots, so any code up to 128
 * is a valid index. Slots for codes that are not listed keep default values. AllDirections lists
 * the eight directions clockwise from east, with y growing southward.
 */
using System;
using Evdania.RasterAnalysis;

namespace Evdania.RasterAnalysis
{
    public static class FlowDirectionExtensions
    {
        public static readonly FlowDirection[] AllDirections = new[] 
        { 
            FlowDirection.East, FlowDirection.SouthEast, FlowDirection.South, 
            FlowDirection.SouthWest, FlowDirection.West, FlowDirection.NorthWest, 
            FlowDirection.North, FlowDirection.NorthEast 
        };

        /// <summary>
        /// These tables are built once, when the class is first used, and are only read afterwards.
        /// </summary>
        private static readonly GridPosition[] LookupOffsets = CreateOffsetLookupTable();
        private static readonly double[] LookupDistances = CreateDistanceLookupTable();
        private static readonly FlowDirection[] OppositeLookup = CreateOppositeLookup();

        private static GridPosition[] CreateOffsetLookupTable()
        {
            var table = new GridPosition[129];
            
            table[(int)FlowDirection.None]      = new GridPosition(0, 0);
            table[(int)FlowDirection.East]      = new GridPosition(1, 0);
            table[(int)FlowDirection.SouthEast] = new GridPosition(1, 1);
            table[(int)FlowDirection.South]     = new GridPosition(0, 1);
            table[(int)FlowDirection.SouthWest] = new GridPosition(-1, 1);
            table[(int)FlowDirection.West]      = new GridPosition(-1, 0);
            table[(int)FlowDirection.NorthWest] = new GridPosition(-1, -1);
            table[(int)FlowDirection.North]     = new GridPosition(0, -1);
            table[(int)FlowDirection.NorthEast] = new GridPosition(1, -1);

            return table;
        }

        private static double[] CreateDistanceLookupTable()
        {
            var table = new double[129];

            table[(int)FlowDirection.None]      = 0.0;
            table[(int)FlowDirection.East]      = 1.0;
            // A diagonal step covers sqrt(2), about 1.414, cell widths.
            table[(int)FlowDirection.SouthEast] = Math.Sqrt(2);
            table[(int)FlowDirection.South]     = 1.0;
            table[(int)FlowDirection.SouthWest] = Math.Sqrt(2);
            table[(int)FlowDirection.West]      = 1.0;
            table[(int)FlowDirection.NorthWest] = Math.Sqrt(2);
            table[(int)FlowDirection.North]     = 1.0;
            table[(int)FlowDirection.NorthEast] = Math.Sqrt(2);

            return table;
        }

        private static FlowDirection[] CreateOppositeLookup()
        {
            var table = new FlowDirection[129];

            table[(int)FlowDirection.None]      = FlowDirection.None;
            
            table[(int)FlowDirection.East]      = FlowDirection.West;
            table[(int)FlowDirection.SouthEast] = FlowDirection.NorthWest;
            table[(int)FlowDirection.South]     = FlowDirection.North;
            table[(int)FlowDirection.SouthWest] = FlowDirection.NorthEast;
            table[(int)FlowDirection.West]      = FlowDirection.East;
            table[(int)FlowDirection.NorthWest] = FlowDirection.SouthEast;
            table[(int)FlowDirection.North]     = FlowDirection.South;
            table[(int)FlowDirection.NorthEast] = FlowDirection.SouthWest;

            return table;
        }

        /// <summary>
        /// A code above 128 indexes past the end of the table and throws IndexOutOfRangeException.
        /// The same holds for GetDistance and GetOppositeDirection.
        /// </summary>
        public static GridPosition GetOffset(this FlowDirection direction)
        {
            return LookupOffsets[(byte)direction];
        }

        public static double GetDistance(this FlowDirection direction)
        {
            return LookupDistances[(byte)direction];
        }

        public static FlowDirection GetOppositeDirection(this FlowDirection direction)
        {
            // None maps to itself, and each listed direction maps to the one pointing back the
            // other way.
            return OppositeLookup[(byte)direction];
        }
    }
}
