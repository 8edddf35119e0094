/*
 * Stores one node of the sewer network and its subtypes (manhole, storage manhole, outlet,
 * infiltration element) as data objects whose setters go through Set. The position is held twice,
 * as the Geometry point and as nullable X and Y fields, and the setters on each side keep the
 * other in step. Levels are nullable, and non-nullable wrappers read an unknown level as 0. The
 * cover level is virtual: SchachtDO uses its own value before the ground level, and both the
 * installation depth and Validate read it. The long-term values are read from and written to a
 * SchachtLangzeitExt extension object.
 */
using Evdania.Basestructures;
using Evdania.Business.Framework;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>A node of the sewer network (manhole, outlet, storage, ...).</summary>
    public abstract class KnotenDO : ElementDO, IPunctualGeometry, ISchachtLangzeitExt
    {
        /// <summary>
        /// One factory, shared by every node, builds the points in SetPosition.
        /// </summary>
        private static readonly GeometryFactory Factory = new GeometryFactory();
        /// <summary>
        /// _geometry, _x and _y describe the same position. _x or _y may hold a value while
        /// _geometry is null, because the other coordinate is still unknown.
        /// </summary>
        private Point _geometry;
        private double? _x;
        private double? _y;
        private double? _gelaendehoehe0;
        private double? _sohlhoehe0;
        private EKanalart _kanalart;
        private bool _kopplung2D;
        private double _schluckvermoegen;

        /// <summary>The position; null while a coordinate is unknown.</summary>
        [DBModel("NetTopologySuite.Geometries.Point")]
        public Point Geometry
        {
            get => _geometry;
            set
            {
                // The coordinates are copied and their change reported only when Set reports that
                // the geometry changed.
                if (Set(ref _geometry, value))
                {
                    // A null point clears both coordinates.
                    _x = value?.X;
                    _y = value?.Y;
                    // XKoordinate and YKoordinate are not stored through Set here, so their change
                    // is reported by hand.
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
            // Setting one coordinate keeps the other as it is. For example, with Y unknown,
            // setting X to 5 leaves Geometry null and keeps X at 5.
            set => SetPosition(value, _y);
        }

        [DBModel("double?")]
        public double? YKoordinate
        {
            get => _y;
            set => SetPosition(_x, value);
        }

        private void SetPosition(double? x, double? y)
        {
            // The point exists only when both coordinates are known. Assigning Geometry overwrites
            // _x and _y from the point, or with null, so the next two lines must come after it to
            // keep a lone coordinate. For example, x = 5 and y = null give Geometry null, and then
            // _x is set to 5 again.
            Geometry = x.HasValue && y.HasValue ? Factory.CreatePoint(new Coordinate(x.Value, y.Value)) : null;
            _x = x;
            _y = y;
        }

        /// <summary>Ground level; null while unknown.</summary>
        [DBModel("double?")]
        public double? Gelaendehoehe0
        {
            get => _gelaendehoehe0;
            set => Set(ref _gelaendehoehe0, value);
        }

        public double Gelaendehoehe
        {
            // An unknown ground level reads as 0, and any assignment through this property makes
            // the level known. Code that must tell unknown apart from 0 uses Gelaendehoehe0.
            get => Gelaendehoehe0 ?? 0;
            set => Gelaendehoehe0 = value;
        }

        /// <summary>Invert level; null while unknown.</summary>
        [DBModel("double?")]
        public double? Sohlhoehe0
        {
            get => _sohlhoehe0;
            set => Set(ref _sohlhoehe0, value);
        }

        public double Sohlhoehe
        {
            // As with Gelaendehoehe, an unknown invert level reads as 0, and assigning here makes
            // it known.
            get => Sohlhoehe0 ?? 0;
            set => Sohlhoehe0 = value;
        }

        [DBModel("EKanalart")]
        public EKanalart Kanalart
        {
            get => _kanalart;
            set => Set(ref _kanalart, value);
        }

        /// <summary>The node exchanges water with the 2D surface model.</summary>
        [DBModel("bool")]
        public bool Kopplung2D
        {
            get => _kopplung2D;
            set => Set(ref _kopplung2D, value);
        }

        /// <summary>Inflow capacity from the surface in l/s.</summary>
        [DBModel("double")]
        public double Schluckvermoegen
        {
            get => _schluckvermoegen;
            set => Set(ref _schluckvermoegen, value);
        }

        /// <summary>The cover level: that of a manhole, else the ground level.</summary>
        public virtual double? GetDeckelhoehe() => Gelaendehoehe0;

        /// <summary>Depth of the invert below the cover.</summary>
        public double? GetEinbautiefeDeckel()
        {
            // Uses the virtual cover level, so a manhole measures from its own cover.
            double? deckel = GetDeckelhoehe();
            // Null when either level is unknown. For example, cover 102.5 and invert 99.0 give
            // 3.5.
            return deckel.HasValue && Sohlhoehe0.HasValue ? deckel.Value - Sohlhoehe0.Value : null;
        }

        public KnotenDO Clone(ExtranSystem system) => CloneTo<KnotenDO>(system);

        public override void Validate(System.Collections.Generic.List<ValidateResult> results)
        {
            base.Validate(results);
            // Read through the override, so a manhole without its own cover level is checked
            // against the ground level.
            double? deckel = GetDeckelhoehe();
            // Equal levels pass, and the check is skipped while either level is unknown. The error
            // is added to results, not thrown.
            if (Sohlhoehe0.HasValue && deckel.HasValue && Sohlhoehe0.Value > deckel.Value)
            {
                results.Add(new ValidateResult
                {
                    Typ = Enums.ValidationType.Error,
                    Message = "Sohlhöhe liegt über der Deckelhöhe",
                    Objekttyp = TypeDisplayName,
                    Objektname = Name
                });
            }
        }

        #region ISchachtLangzeitExt

        /// <summary>
        /// Getters call GetExtension with false and read through ?., so without an extension object
        /// they return null. Setters call it with true and write to the object it returns.
        /// </summary>
        public double? SchachtLangzeitExt_Bagatellgrenze { get => GetExtension<SchachtLangzeitExt>(false)?.Bagatellgrenze; set => GetExtension<SchachtLangzeitExt>(true).Bagatellgrenze = value; }
        public double? SchachtLangzeitExt_Bezugsniveau { get => GetExtension<SchachtLangzeitExt>(false)?.Bezugsniveau; set => GetExtension<SchachtLangzeitExt>(true).Bezugsniveau = value; }
        /// <summary>
        /// Without an extension object these read as the enum default and 0, which look the same as
        /// stored values.
        /// </summary>
        public EBebauungsklasse SchachtLangzeitExt_Bebauungsklasse { get => GetExtension<SchachtLangzeitExt>(false)?.Bebauungsklasse ?? default; set => GetExtension<SchachtLangzeitExt>(true).Bebauungsklasse = value; }
        public int SchachtLangzeitExt_HydrZustandsklasse { get => GetExtension<SchachtLangzeitExt>(false)?.HydrZustandsklasse ?? 0; set => GetExtension<SchachtLangzeitExt>(true).HydrZustandsklasse = value; }
        public string SchachtLangzeitExt_Risikoklasse { get => GetExtension<SchachtLangzeitExt>(false)?.Risikoklasse; set => GetExtension<SchachtLangzeitExt>(true).Risikoklasse = value; }
        public double? SchachtLangzeitExt_ZulUeberflutungshaeufigkeit { get => GetExtension<SchachtLangzeitExt>(false)?.ZulUeberflutungshaeufigkeit; set => GetExtension<SchachtLangzeitExt>(true).ZulUeberflutungshaeufigkeit = value; }
        public double? SchachtLangzeitExt_ZulUeberstauhaeufigkeit { get => GetExtension<SchachtLangzeitExt>(false)?.ZulUeberstauhaeufigkeit; set => GetExtension<SchachtLangzeitExt>(true).ZulUeberstauhaeufigkeit = value; }
        public double? SchachtLangzeitExt_ZulUeberstauvolumen { get => GetExtension<SchachtLangzeitExt>(false)?.ZulUeberstauvolumen; set => GetExtension<SchachtLangzeitExt>(true).ZulUeberstauvolumen = value; }

        #endregion
    }

    /// <summary>
    /// A manhole, with an optional cover level of its own.
    /// </summary>
    [DBModel("Schacht")]
    public class SchachtDO : KnotenDO
    {
        private double? _deckelhoehe0;
        private double? _oberflaeche;
        private bool _druckdichterDeckel;

        [DBModel("double?")]
        public double? Deckelhoehe0
        {
            get => _deckelhoehe0;
            set => Set(ref _deckelhoehe0, value);
        }

        /// <summary>
        /// Reads 0 while unknown, unlike GetDeckelhoehe, which falls back to the ground level.
        /// </summary>
        public double Deckelhoehe
        {
            get => Deckelhoehe0 ?? 0;
            set => Deckelhoehe0 = value;
        }

        /// <summary>Surface of the manhole in m².</summary>
        [DBModel("double?")]
        public double? Oberflaeche
        {
            get => _oberflaeche;
            set => Set(ref _oberflaeche, value);
        }

        /// <summary>The manhole has a pressure-tight cover.</summary>
        [DBModel("bool")]
        public bool DruckdichterDeckel
        {
            get => _druckdichterDeckel;
            set => Set(ref _druckdichterDeckel, value);
        }

        /// <summary>
        /// Own cover level first, else the ground level. Deckelhoehe0 null and Gelaendehoehe0 101
        /// give 101. With both null the result is null, and both the depth and the level check in
        /// Validate are skipped.
        /// </summary>
        public override double? GetDeckelhoehe() => Deckelhoehe0 ?? Gelaendehoehe0;
    }

    /// <summary>
    /// Adds no values of its own, so its cover level is the ground level from KnotenDO.
    /// </summary>
    [DBModel("Speicherschacht")]
    public class SpeicherschachtDO : KnotenDO
    {
    }

    /// <summary>
    /// An outlet with its type, a constant water level and a time series of levels.
    /// </summary>
    [DBModel("Auslass")]
    public class AuslassDO : KnotenDO
    {
        private EAuslasstyp _typ;
        private double _konstanterWasserspiegel;
        /// <summary>
        /// Starts null until a series is assigned.
        /// </summary>
        private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> _zeitreihe;

        [DBModel("EAuslasstyp")]
        public EAuslasstyp Typ
        {
            get => _typ;
            set => Set(ref _typ, value);
        }

        [DBModel("double")]
        public double KonstanterWasserspiegel
        {
            get => _konstanterWasserspiegel;
            set => Set(ref _konstanterWasserspiegel, value);
        }

        /// <summary>Water level over time at the outlet.</summary>
        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> Zeitreihe
        {
            get => _zeitreihe;
            set => Set(ref _zeitreihe, value);
        }
    }

    /// <summary>
    /// An infiltration element, told apart only by its type.
    /// </summary>
    [DBModel("Versickerungselement")]
    public class VersickerungselementDO : KnotenDO
    {
        private EVersickerungselement _typ;

        [DBModel("EVersickerungselement")]
        public EVersickerungselement Typ
        {
            get => _typ;
            set => Set(ref _typ, value);
        }
    }

    /// <summary>Long-term simulation values of a node (table SchachtLangzeit).</summary>
    [DBModel("SchachtLangzeit")]
    public class SchachtLangzeitExt
    {
        /// <summary>
        /// Key of the row in SchachtLangzeit.
        /// </summary>
        [DBModel("int")]
        public int Id { get; set; }

        /// <summary>Id of the risk class (RisikoklasseDO) named in Risikoklasse.</summary>
        [DBModel("int")]
        public int RisikoklasseRef { get; set; }

        /// <summary>
        /// Plain auto-properties: unlike the node's values, changes here are not reported through
        /// Set.
        /// </summary>
        [DBModel("double?")]
        public double? Bagatellgrenze { get; set; }
        [DBModel("double?")]
        public double? Bezugsniveau { get; set; }
        [DBModel("EBebauungsklasse")]
        public EBebauungsklasse Bebauungsklasse { get; set; }
        [DBModel("int")]
        public int HydrZustandsklasse { get; set; }
        [DBModel("string")]
        public string Risikoklasse { get; set; }
        [DBModel("double?")]
        public double? ZulUeberflutungshaeufigkeit { get; set; }
        [DBModel("double?")]
        public double? ZulUeberstauhaeufigkeit { get; set; }
        [DBModel("double?")]
        public double? ZulUeberstauvolumen { get; set; }
    }
}
