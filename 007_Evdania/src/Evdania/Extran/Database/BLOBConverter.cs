/*
 * Encodes list values into byte arrays and decodes them back. Every list writer and reader goes
 * through the shared helpers Write and Read. Write emits a 4-byte count followed by each item.
 * Read trusts that count. FromBLOB picks a decoder by target type; bitmaps are only encoded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Evdania.Basestructures;

namespace Evdania.Extran.Database
{
    /// <summary>
    /// Converts list values to the byte arrays (BLOBs) of the model database and back. Layout:
    /// a 4-byte count, then the items (strings as UTF-8 with a 4-byte length, numbers as 8 or
    /// 4 bytes, a time pair as ticks and value). A bitmap is stored as PNG.
    /// </summary>
    public static class BLOBConverter
    {
        /// <summary>
        /// Plain UTF-8 with no count prefix. Only ToCharArray reverses this.
        /// </summary>
        public static byte[] ToBLOB(char[] chars) => Encoding.UTF8.GetBytes(chars ?? Array.Empty<char>());

        public static byte[] ToBLOB(List<string> values) => Write(values, (w, v) =>
        {
            // A null string is written as zero bytes, so it reads back as "" rather than null.
            byte[] bytes = Encoding.UTF8.GetBytes(v ?? string.Empty);
            // The prefix is the byte length, not the char length. For "ä" it is 2.
            w.Write(bytes.Length);
            w.Write(bytes);
        });

        public static byte[] ToBLOB(List<double> values) => Write(values, (w, v) => w.Write(v));

        public static byte[] ToBLOB(List<int> values) => Write(values, (w, v) => w.Write(v));

        public static byte[] ToBLOB(ICollection<EvdaniaKeyValuePair<TimeSpan, double>> values) => Write(values, (w, v) =>
        {
            // A TimeSpan is stored as its Int64 ticks, so each pair takes 16 bytes.
            w.Write(v.Key.Ticks);
            w.Write(v.Value);
        });

        public static byte[] ToBLOB(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG encoding. FromBLOB has no branch that turns it back into a Bitmap.
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static char[] ToCharArray(byte[] blob) => Encoding.UTF8.GetChars(blob ?? Array.Empty<byte>());

        /// <summary>
        /// Reads the length first, then that many bytes, matching the order
        /// ToBLOB(List&lt;string&gt;) writes.
        /// </summary>
        public static List<string> ToStringList(byte[] blob) => Read(blob, r => Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32())));

        public static List<double> ToDoubleList(byte[] blob) => Read(blob, r => r.ReadDouble());

        public static List<int> ToIntList(byte[] blob) => Read(blob, r => r.ReadInt32());

        public static List<EvdaniaKeyValuePair<TimeSpan, double>> ToTimeValueList(byte[] blob) =>
            Read(blob, r => new EvdaniaKeyValuePair<TimeSpan, double>(new TimeSpan(r.ReadInt64()), r.ReadDouble()));

        /// <summary>Decodes a BLOB into the given list type; null if the type is not a BLOB type.</summary>
        public static object FromBLOB(Type type, byte[] blob)
        {
            if (type == typeof(char[])) return ToCharArray(blob);
            if (type == typeof(List<string>)) return ToStringList(blob);
            if (type == typeof(List<double>)) return ToDoubleList(blob);
            if (type == typeof(List<int>)) return ToIntList(blob);
            // Matches any type that implements this collection interface. A List is returned even
            // if another collection type was requested.
            if (typeof(ICollection<EvdaniaKeyValuePair<TimeSpan, double>>).IsAssignableFrom(type)) return ToTimeValueList(blob);
            // Unknown types, including Bitmap, give null.
            return null;
        }

        private static byte[] Write<T>(ICollection<T> values, Action<BinaryWriter, T> writeItem)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // A null list writes count 0, so null and empty lists both read back as empty.
                writer.Write(values?.Count ?? 0);
                if (values != null)
                {
                    foreach (T value in values)
                    {
                        writeItem(writer, value);
                    }
                }
                // Flushes the writer so its buffered bytes reach the stream before it is copied.
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static List<T> Read<T>(byte[] blob, Func<BinaryReader, T> readItem)
        {
            List<T> result = new List<T>();
            // Fewer than 4 bytes cannot hold a count, so the result is an empty list rather than
            // an exception.
            if (blob == null || blob.Length < 4)
            {
                return result;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(blob)))
            {
                // The count is not checked against the blob size. A truncated blob makes the item
                // reader throw EndOfStreamException.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    result.Add(readItem(reader));
                }
            }
            return result;
        }
    }
}
