// Stands in for WPF's colours, 3D vectors and translations (System.Windows.Media, System.Windows.Media.Media3D) on Linux.
namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>
    /// The named colours that the drawing uses, with their usual web values.
    /// </summary>
    public static class Colors
    {
        public static Color Black => Color.FromRgb(0x00, 0x00, 0x00);
        public static Color Blue => Color.FromRgb(0x00, 0x00, 0xFF);
        public static Color DarkBlue => Color.FromRgb(0x00, 0x00, 0x8B);
        public static Color DarkGreen => Color.FromRgb(0x00, 0x64, 0x00);
        public static Color DarkRed => Color.FromRgb(0x8B, 0x00, 0x00);
        public static Color DeepSkyBlue => Color.FromRgb(0x00, 0xBF, 0xFF);
        public static Color Gray => Color.FromRgb(0x80, 0x80, 0x80);
        public static Color LightGray => Color.FromRgb(0xD3, 0xD3, 0xD3);
        public static Color SaddleBrown => Color.FromRgb(0x8B, 0x45, 0x13);
    }

    public abstract class GeneralTransform
    {
        public Point Transform(Point point) => Apply(point);

        protected abstract Point Apply(Point point);
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public TranslateTransform(double offsetX, double offsetY)
        {
            X = offsetX;
            Y = offsetY;
        }

        public double X { get; set; }

        public double Y { get; set; }

        protected override Point Apply(Point point) => new Point(point.X + X, point.Y + Y);
    }
}

namespace System.Windows.Media.Media3D
{
    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Always formats in the invariant culture with commas, unlike WPF, whose ToString uses the
        /// current culture and separates with ';' where that culture's decimal separator is a
        /// comma.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }
}
