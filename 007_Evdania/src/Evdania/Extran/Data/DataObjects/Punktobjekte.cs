/*
 * Point-located model objects keep their position both as a NetTopologySuite point and as two
 * nullable coordinates. Writing Geometry copies its X and Y into the coordinate fields. Writing
 * either coordinate goes through SetPosition, which rebuilds the point only when both coordinates
 * are known. Street inlets and single dischargers add a named reference to a node or a pipe, while
 * the rain gauge stores plain coordinates and builds its point only when asked.
 */
using Evdania.Business.Framework;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>Base of the model objects with a point geometry that are not network nodes.</summary>
    public abstract class PunktObjektDO : ModellObjektDO, IPunctualGeometry
    {
        /// <summary>
        /// Shared by all instances; PunktObjektDO creates its points only through SetPosition.
        /// </summary>
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private Point _geometry;
        private double? _x;
        private double? _y;

        /// <summary>The position; null while a coordinate is unknown.</summary>
        [DBModel("NetTopologySuite.Geometries.Point")]
        public Point Geometry
        {
            get => _geometry;
            set
            {
                // The coordinate fields are refreshed and change notices raised only when Set
                // reports that the geometry changed; a null point clears both coordinates.
                if (Set(ref _geometry, value))
                {
                    _x = value?.X;
                    _y = value?.Y;
                    OnPropertyChanged(nameof(XKoordinate));
                    OnPropertyChanged(nameof(YKoordinate));
                }
            }
        }

        public override Geometry GetGeometry() => Geometry;

        [DBModel("double?")]
        public double? XKoordinate
        {
            get => _x;
            set => SetPosition(value, _y);
        }

        [DBModel("double?")]
        public double? YKoordinate
        {
            get => _y;
            set => SetPosition(_x, value);
        }

        /// <summary>
        /// Geometry is assigned first and the fields after it, because the Geometry setter resets
        /// them to null when no point can be made. Example: setting X to 5 while Y is null leaves
        /// no geometry but keeps X at 5; setting Y to 7 afterwards creates Point(5, 7).
        /// </summary>
        private void SetPosition(double? x, double? y)
        {
            Geometry = x.HasValue && y.HasValue ? Factory.CreatePoint(new Coordinate(x.Value, y.Value)) : null;
            _x = x;
            _y = y;
        }
    }

    /// <summary>A street inlet, connected to a manhole.</summary>
    [DBModel("Strassenablauf")]
    public class StrassenablaufDO : PunktObjektDO
    {
        private double? _oberflaeche;
        private double? _schluckvermoegen;

        [DBModel("string")]
        public string Anschlussschacht
        {
            // The name and the object reference are read and written through the same entry, keyed
            // by the name of AnschlussschachtRef.
            get => GetRefName(nameof(AnschlussschachtRef));
            set => SetRefName(nameof(AnschlussschachtRef), value);
        }

        [DBModel("KnotenDO")]
        public KnotenDO AnschlussschachtRef
        {
            get => GetRef<KnotenDO>(nameof(AnschlussschachtRef));
            set => SetRef(nameof(AnschlussschachtRef), value);
        }

        /// <summary>Inlet surface in m².</summary>
        [DBModel("double?")]
        public double? Oberflaeche
        {
            get => _oberflaeche;
            set => Set(ref _oberflaeche, value);
        }

        /// <summary>Inflow capacity in l/s.</summary>
        [DBModel("double?")]
        public double? Schluckvermoegen
        {
            get => _schluckvermoegen;
            set => Set(ref _schluckvermoegen, value);
        }
    }

    /// <summary>A single discharger into a pipe.</summary>
    [DBModel("Einzeleinleiter")]
    public class EinzeleinleiterDO : PunktObjektDO
    {
        [DBModel("string")]
        public string Rohr
        {
            get => GetRefName(nameof(RohrRef));
            set => SetRefName(nameof(RohrRef), value);
        }

        [DBModel("RohrDO")]
        public RohrDO RohrRef
        {
            get => GetRef<RohrDO>(nameof(RohrRef));
            set => SetRef(nameof(RohrRef), value);
        }
    }

    /// <summary>A rain gauge; its position may be unknown.</summary>
    [DBModel("Regenschreiber")]
    public class RegenschreiberDO : ParameterDO
    {
        private double? _xKoordinate;
        private double? _yKoordinate;

        [DBModel("double?")]
        public double? XKoordinate
        {
            get => _xKoordinate;
            set => Set(ref _xKoordinate, value);
        }

        [DBModel("double?")]
        public double? YKoordinate
        {
            get => _yKoordinate;
            set => Set(ref _yKoordinate, value);
        }

        /// <summary>
        /// Unlike PunktObjektDO, a new point is built on each call from the stored coordinates; if
        /// either coordinate is missing the result is null.
        /// </summary>
        public override Geometry GetGeometry()
        {
            return XKoordinate.HasValue && YKoordinate.HasValue
                ? new GeometryFactory().CreatePoint(new Coordinate(XKoordinate.Value, YKoordinate.Value))
                : null;
        }
    }

    /// <summary>A note placed in the map.</summary>
    [DBModel("Notiz")]
    public class NotizDO : PunktObjektDO
    {
    }
}
