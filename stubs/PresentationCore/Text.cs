// Stands in for WPF's font weights and text wrapping (System.Windows.FontWeight, FontWeights, TextWrapping) on Linux.
namespace System.Windows
{
    public struct FontWeight : IEquatable<FontWeight>
    {
        private readonly int _weight;

        /// <summary>
        /// The weight is stored unshifted, so default(FontWeight) is not Normal here, unlike WPF,
        /// where it is.
        /// </summary>
        private FontWeight(int weight)
        {
            _weight = weight;
        }

        internal static FontWeight FromValue(int weight) => new FontWeight(weight);

        public bool Equals(FontWeight other) => _weight == other._weight;

        public override bool Equals(object obj) => obj is FontWeight other && Equals(other);

        public override int GetHashCode() => _weight;

        public static bool operator ==(FontWeight left, FontWeight right) => left.Equals(right);

        public static bool operator !=(FontWeight left, FontWeight right) => !left.Equals(right);
    }

    public static class FontWeights
    {
        public static FontWeight Normal => FontWeight.FromValue(400);
    }

    public enum TextWrapping
    {
        WrapWithOverflow = 0,
        NoWrap = 1,
        Wrap = 2
    }
}
