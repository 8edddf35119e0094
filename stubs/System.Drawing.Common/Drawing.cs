// Stands in for System.Drawing.Common's Font, Icon, Image, Bitmap and ImageFormat on Linux (no GDI+ there).
using System.Drawing.Imaging;
using System.IO;

namespace System.Drawing
{
    /// <summary>
    /// A font as its family name and size; measuring text is left to the callers' measure adapters.
    /// </summary>
    public sealed class Font
    {
        public Font(string familyName, float emSize)
        {
            Name = familyName;
            Size = emSize;
        }

        public string Name { get; }

        public float Size { get; }
    }

    /// <summary>
    /// An icon kept as the bytes of its .ico file, as resources hand it over.
    /// </summary>
    public sealed class Icon
    {
        public Icon(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            Data = copy.ToArray();
        }

        public byte[] Data { get; }
    }

    public abstract class Image
    {
        public void Save(Stream stream, ImageFormat format) => throw new PlatformNotSupportedException("Images need GDI+, which this machine does not have.");
    }

    public sealed class Bitmap : Image
    {
        private Bitmap()
        {
        }
    }
}

namespace System.Drawing.Imaging
{
    public sealed class ImageFormat
    {
        private ImageFormat(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static ImageFormat Png { get; } = new ImageFormat("Png");
    }
}
