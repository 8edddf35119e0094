// Stand-in for DotSpatial.Data.Extent (DotSpatial is not served): a rectangle, convertible to a NetTopologySuite Envelope.
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    public class Extent
    {
        public Extent()
        {
        }

        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }

        public double XMin { get => MinX; set => MinX = value; }
        public double YMin { get => MinY; set => MinY = value; }
        public double XMax { get => MaxX; set => MaxX = value; }
        public double YMax { get => MaxY; set => MaxY = value; }

        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;

        /// <summary>False for an inverted (empty) extent.</summary>
        public bool IsValid => MinX <= MaxX && MinY <= MaxY;

        public Envelope ToEnvelope() => IsValid ? new Envelope(MinX, MaxX, MinY, MaxY) : new Envelope();

        public override string ToString() => $"{MinX}, {MinY}, {MaxX}, {MaxY}";
    }
}
