// Stands in for ArcGIS.Core.Geometry.SpatialReference and SpatialReferenceBuilder of the ArcGIS Pro SDK: a coordinate system named by its EPSG code and/or WKT.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DotSpatial.Projections;

namespace ArcGIS.Core.Geometry
{
    public sealed class SpatialReference
    {
        internal SpatialReference(int wkid, string wkt)
        {
            if (wkid <= 0 && !string.IsNullOrEmpty(wkt))
            {
                wkid = WkidFromWkt(wkt);
            }
            Wkid = Math.Max(wkid, 0);
            IsGeographic = !string.IsNullOrEmpty(wkt)
                ? wkt.TrimStart().StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase) || wkt.TrimStart().StartsWith("GEOGCRS", StringComparison.OrdinalIgnoreCase)
                : IsGeographicCode(Wkid);
            Name = !string.IsNullOrEmpty(wkt) ? NameFromWkt(wkt) ?? "EPSG:" + Wkid : Wkid > 0 ? "EPSG:" + Wkid : "Unknown";
            Wkt = !string.IsNullOrEmpty(wkt) ? wkt : MakeWkt();
        }

        public int Wkid { get; }

        public string Wkt { get; }

        public string Name { get; }

        public bool IsGeographic { get; }

        public bool IsUnknown => Wkid == 0 && string.IsNullOrEmpty(NameFromWkt(Wkt));

        /// <summary>The default tolerance: 1 mm, or its equivalent in degrees.</summary>
        public double XYTolerance => IsGeographic ? 8.983152841195215e-9 : 0.001;

        /// <summary>The default resolution: 0.1 mm, or its equivalent in degrees.</summary>
        public double XYResolution => IsGeographic ? 1e-9 : 0.0001;

        public override bool Equals(object obj)
            => obj is SpatialReference other && (Wkid > 0 ? Wkid == other.Wkid : Wkt == other.Wkt);

        public override int GetHashCode() => Wkid > 0 ? Wkid : Wkt.GetHashCode();

        public override string ToString() => Name;

        /// <summary>The kind of the system that DotSpatial builds for the code; a code it does not know counts as projected.</summary>
        private static bool IsGeographicCode(int wkid)
        {
            try
            {
                return ProjectionInfo.FromEpsgCode(wkid).IsLatLon;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        private string MakeWkt()
        {
            if (Wkid == 0)
            {
                return string.Empty;
            }
            string kind = IsGeographic ? "GEOGCS" : "PROJCS";
            return string.Format(CultureInfo.InvariantCulture, "{0}[\"EPSG:{1}\",AUTHORITY[\"EPSG\",\"{1}\"]]", kind, Wkid);
        }

        private static int WkidFromWkt(string wkt)
        {
            // The outermost authority is the last one in the text.
            var matches = Regex.Matches(wkt, "(?:AUTHORITY|ID)\\[\\s*\"EPSG\"\\s*,\\s*\"?(\\d+)\"?\\s*\\]", RegexOptions.IgnoreCase);
            return matches.Count > 0 ? int.Parse(matches[matches.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture) : 0;
        }

        private static string NameFromWkt(string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }
            var match = Regex.Match(wkt, "^\\s*[A-Z]+\\[\\s*\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }
    }

    public static class SpatialReferenceBuilder
    {
        public static SpatialReference CreateSpatialReference(int wkid) => new SpatialReference(wkid, null);

        public static SpatialReference CreateSpatialReference(string wkt) => new SpatialReference(0, wkt);
    }
}
