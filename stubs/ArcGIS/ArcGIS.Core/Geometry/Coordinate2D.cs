// Stands in for ArcGIS.Core.Geometry.Coordinate2D of the ArcGIS Pro SDK: a plain x/y pair.
namespace ArcGIS.Core.Geometry
{
    public struct Coordinate2D
    {
        public Coordinate2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
