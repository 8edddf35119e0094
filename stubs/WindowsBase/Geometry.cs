// Stands in for WPF's 2D value types (System.Windows.Point, Vector, Size, Rect) on Linux.
namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static Point operator +(Point point, Vector vector) => new Point(point.X + vector.X, point.Y + vector.Y);

        /// <summary>
        /// Always formats in the invariant culture with commas, unlike WPF, which uses the current
        /// culture and separates with ';' where the decimal separator is a comma.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"{X},{Y}");
    }

    public struct Vector
    {
        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static Vector operator *(Vector vector, double scalar) => new Vector(vector.X * scalar, vector.Y * scalar);
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>
    /// An axis-parallel rectangle; Empty has no position and no size and is the neutral start of Union.
    /// </summary>
    public struct Rect
    {
        /// <summary>
        /// Negative sizes are taken without a check and make IsEmpty true, whereas WPF's
        /// constructor and Width and Height setters throw.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point point1, Point point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
        {
        }

        public static Rect Empty => new Rect { X = double.PositiveInfinity, Y = double.PositiveInfinity, Width = double.NegativeInfinity, Height = double.NegativeInfinity };

        public bool IsEmpty => Width < 0;

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public void Union(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return;
            }

            if (IsEmpty)
            {
                this = rect;
                return;
            }

            double left = Math.Min(X, rect.X);
            double top = Math.Min(Y, rect.Y);
            Width = Math.Max(X + Width, rect.X + rect.Width) - left;
            Height = Math.Max(Y + Height, rect.Y + rect.Height) - top;
            X = left;
            Y = top;
        }

        public void Union(Point point) => Union(new Rect(point, point));

        public override string ToString() => IsEmpty ? "Empty" : FormattableString.Invariant($"{X},{Y},{Width},{Height}");
    }
}
