// Stand-in for DotSpatial.Projections.ProjectionInfo (DotSpatial is not served); builds the coordinate system with ProjNET.
using System;
using System.Collections.Generic;
using ProjNet.CoordinateSystems;

namespace DotSpatial.Projections
{
    /// <summary>
    /// A coordinate reference system given by its EPSG code. The codes used for German models are
    /// known: WGS 84 (4326), ETRS89 (4258), DHDN (4314), Web Mercator (3857), UTM on WGS 84
    /// (326xx/327xx), ETRS89 / UTM (258xx), ETRS89 / UTM with zone prefix (4647, 5650, 5651, 5652,
    /// 5653) and DHDN / Gauss-Krüger (31466-31469). Two infos are equal when their EPSG codes are.
    /// </summary>
    public class ProjectionInfo : IEquatable<ProjectionInfo>
    {
        /// <summary>
        /// Coordinate systems here are built with ProjNET's factory, whereas DotSpatial builds a
        /// ProjectionInfo from Proj4-style parameters and projects with its own code, so names and
        /// transformed coordinates need not match the library's.
        /// </summary>
        private static readonly CoordinateSystemFactory Factory = new CoordinateSystemFactory();

        private ProjectionInfo(int epsgCode, CoordinateSystem coordinateSystem)
        {
            EpsgCode = epsgCode;
            CoordinateSystem = coordinateSystem;
        }

        public int EpsgCode { get; }

        /// <summary>The ProjNET coordinate system.</summary>
        public CoordinateSystem CoordinateSystem { get; }

        public bool IsLatLon => CoordinateSystem is GeographicCoordinateSystem;

        public string Name => CoordinateSystem.Name;

        /// <summary>Throws ArgumentOutOfRangeException for a code that is not known.</summary>
        public static ProjectionInfo FromEpsgCode(int epsgCode)
        {
            return new ProjectionInfo(epsgCode, Create(epsgCode));
        }

        private static CoordinateSystem Create(int code)
        {
            if (code == 4326)
            {
                return GeographicCoordinateSystem.WGS84;
            }
            if (code == 3857)
            {
                return ProjectedCoordinateSystem.WebMercator;
            }
            if (code > 32600 && code <= 32660)
            {
                return ProjectedCoordinateSystem.WGS84_UTM(code - 32600, true);
            }
            if (code > 32700 && code <= 32760)
            {
                return ProjectedCoordinateSystem.WGS84_UTM(code - 32700, false);
            }
            if (code >= 25828 && code <= 25838)
            {
                return Etrs89Utm(code, code - 25800, 0);
            }
            switch (code)
            {
                case 4258: return Etrs89();
                case 4314: return Dhdn();
                case 4647: return Etrs89Utm(code, 32, 32000000);
                case 5650: return Etrs89Utm(code, 33, 33000000);
                case 5651: return Etrs89Utm(code, 31, 31000000);
                case 5652: return Etrs89Utm(code, 32, 32000000);
                case 5653: return Etrs89Utm(code, 33, 33000000);
            }
            if (code >= 31466 && code <= 31469)
            {
                return GaussKrueger(code, code - 31464);
            }
            // Every code not matched above ends here, while DotSpatial itself resolves a far
            // larger set of EPSG codes from the code table it ships with.
            throw new ArgumentOutOfRangeException(nameof(code), code, "EPSG code not supported");
        }

        private static GeographicCoordinateSystem Geographic(string name, Ellipsoid ellipsoid, Wgs84ConversionInfo toWgs84)
        {
            HorizontalDatum datum = Factory.CreateHorizontalDatum(name, DatumType.HD_Geocentric, ellipsoid, toWgs84);
            return Factory.CreateGeographicCoordinateSystem(name, AngularUnit.Degrees, datum, PrimeMeridian.Greenwich,
                new AxisInfo("Lon", AxisOrientationEnum.East), new AxisInfo("Lat", AxisOrientationEnum.North));
        }

        private static ProjectedCoordinateSystem TransverseMercator(string name, GeographicCoordinateSystem geographic,
            double centralMeridian, double scale, double falseEasting)
        {
            List<ProjectionParameter> parameters = new List<ProjectionParameter>
            {
                new ProjectionParameter("latitude_of_origin", 0),
                new ProjectionParameter("central_meridian", centralMeridian),
                new ProjectionParameter("scale_factor", scale),
                new ProjectionParameter("false_easting", falseEasting),
                new ProjectionParameter("false_northing", 0)
            };
            IProjection projection = Factory.CreateProjection("Transverse_Mercator", "Transverse_Mercator", parameters);
            return Factory.CreateProjectedCoordinateSystem(name, geographic, projection, LinearUnit.Metre,
                new AxisInfo("East", AxisOrientationEnum.East), new AxisInfo("North", AxisOrientationEnum.North));
        }

        private static ProjectedCoordinateSystem Etrs89Utm(int code, int zone, double zonePrefix)
        {
            return TransverseMercator($"ETRS89 / UTM zone {zone}N (EPSG {code})", Etrs89(), zone * 6 - 183, 0.9996, 500000 + zonePrefix);
        }

        private static GeographicCoordinateSystem Etrs89()
        {
            Ellipsoid grs80 = Factory.CreateFlattenedSphere("GRS 1980", 6378137, 298.257222101, LinearUnit.Metre);
            return Geographic("ETRS89", grs80, new Wgs84ConversionInfo());
        }

        private static ProjectedCoordinateSystem GaussKrueger(int code, int zone)
        {
            return TransverseMercator($"DHDN / 3-degree Gauss-Kruger zone {zone} (EPSG {code})", Dhdn(), zone * 3, 1.0, zone * 1000000 + 500000);
        }

        private static GeographicCoordinateSystem Dhdn()
        {
            Ellipsoid bessel = Factory.CreateFlattenedSphere("Bessel 1841", 6377397.155, 299.1528128, LinearUnit.Metre);
            return Geographic("DHDN", bessel, new Wgs84ConversionInfo(598.1, 73.7, 418.2, 0.202, 0.045, -2.455, 6.7));
        }

        public bool Equals(ProjectionInfo other) => other != null && other.EpsgCode == EpsgCode;

        public override bool Equals(object obj) => Equals(obj as ProjectionInfo);

        public override int GetHashCode() => EpsgCode;

        public override string ToString() => $"EPSG:{EpsgCode} {Name}";
    }
}
