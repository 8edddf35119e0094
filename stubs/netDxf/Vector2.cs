// Stands in for netDxf.Vector2: a two-dimensional point or vector with double coordinates.
namespace netDxf
{
    /// <summary>
    /// A point or vector in the plane.
    /// </summary>
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString() => $"{X};{Y}";
    }
}
