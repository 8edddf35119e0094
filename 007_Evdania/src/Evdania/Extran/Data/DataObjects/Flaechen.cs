/*
 * Model objects with an area or line geometry. A shared base holds a MultiPolygon and returns it
 * through GetGeometry, and the concrete classes add stored values and references. Each reference
 * is a pair of properties that share one key, nameof of the Ref property: the string side reads
 * and writes the referenced name, and the Ref side holds the resolved entity. FlaecheDO can build
 * a fictitious square from its size and keeps a process-wide counter that tokens raise and lower.
 * GipsEinzugsflaecheDO.Groesse has no setter and is always computed from its geometry.
 */
using System;
using System.Threading;
using Evdania.Business.Framework;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>Base of the objects with an area geometry.</summary>
    public abstract class FlaechenObjektDO : ModellObjektDO, IMultiPolygonGeometry
    {
        private MultiPolygon _geometry;

        /// <summary>
        /// EntityCloner copies a Geometry value with Copy(), so a clone never shares this polygon
        /// with its source.
        /// </summary>
        [DBModel("NetTopologySuite.Geometries.MultiPolygon")]
        public MultiPolygon Geometry
        {
            get => _geometry;
            set => Set(ref _geometry, value);
        }

        /// <summary>
        /// Lets code that only knows the base model object reach this MultiPolygon; the result is
        /// null while none is set.
        /// </summary>
        public override Geometry GetGeometry() => Geometry;
    }

    /// <summary>A drawn 2D area with a segment class (boundaries, obstacles, ...).</summary>
    public abstract class SegmentklassenObjektDO : FlaechenObjektDO, ISegmentklasse
    {
    }

    /// <summary>
    /// A single (runoff) area of the hydrological model; it drains to a pipe (Haltung).
    /// Without a drawn polygon it gets a fictitious square of its size at the pipe.
    /// </summary>
    [DBModel("Flaeche")]
    public class FlaecheDO : FlaechenObjektDO, IFlaeche
    {
        /// <summary>
        /// Shared by every FlaecheDO and every thread. It counts the tokens handed out and not yet
        /// disposed, which is why access goes through Interlocked and Volatile.
        /// </summary>
        private static int _interruptCount;
        private double _groesse;
        private EFlaechentyp _flaechentyp;
        private ETypFlaechenArt2 _typ;
        private bool _flaeche2D;
        private bool _istPolygonalflaeche;
        private double? _geomSchwerpunktXKoordinate;
        private double? _geomSchwerpunktYKoordinate;

        /// <summary>
        /// While a token is held (e.g. during loading), derived pipe values are not recomputed on
        /// every change.
        /// </summary>
        public static IDisposable GetInterruptHaltungsberechnungToken()
        {
            // Tokens nest: with two open tokens the count is 2, and the flag stays true until both
            // have been disposed.
            Interlocked.Increment(ref _interruptCount);
            return new InterruptToken();
        }

        /// <summary>
        /// True while at least one token is open; Volatile.Read sees increments made on other
        /// threads.
        /// </summary>
        public static bool HaltungsberechnungUnterbrochen => Volatile.Read(ref _interruptCount) > 0;

        private sealed class InterruptToken : IDisposable
        {
            /// <summary>
            /// Stays 0 until the first Dispose, so that a second call cannot lower the shared count
            /// twice.
            /// </summary>
            private int _disposed;

            public void Dispose()
            {
                // Interlocked.Exchange returns the old value, so only the first Dispose of this
                // token sees 0 and decrements, even when threads call it at the same time.
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    Interlocked.Decrement(ref _interruptCount);
                }
            }
        }

        /// <summary>Size in ha.</summary>
        [DBModel("double")]
        public double Groesse
        {
            // UpdateFiktivgeometrie reads this size to scale its square.
            // ExtranSystem.SyncBeforeDoModelDatabase overwrites it with the geometry area divided
            // by 10000 for every area that has a geometry.
            get => _groesse;
            set => Set(ref _groesse, value);
        }

        [DBModel("EFlaechentyp")]
        public EFlaechentyp Flaechentyp
        {
            get => _flaechentyp;
            set => Set(ref _flaechentyp, value);
        }

        /// <summary>Paved or unpaved.</summary>
        [DBModel("ETypFlaechenArt2")]
        public ETypFlaechenArt2 Typ
        {
            get => _typ;
            set => Set(ref _typ, value);
        }

        /// <summary>The area takes part in the 2D surface model.</summary>
        [DBModel("bool")]
        public bool Flaeche2D
        {
            get => _flaeche2D;
            set => Set(ref _flaeche2D, value);
        }

        /// <summary>The geometry was drawn (not fictitious).</summary>
        [DBModel("bool")]
        public bool IstPolygonalflaeche
        {
            get => _istPolygonalflaeche;
            set => Set(ref _istPolygonalflaeche, value);
        }

        /// <summary>
        /// This property has only a getter, so EntityCloner skips it because it cannot be written;
        /// the value reaches a clone through IstPolygonalflaeche.
        /// </summary>
        public bool Polygonflaeche => IstPolygonalflaeche;

        /// <summary>Position of an area without a drawn polygon (its centre).</summary>
        [DBModel("double?")]
        public double? GeomSchwerpunktXKoordinate
        {
            // UpdateFiktivgeometrie uses the stored centre only when both X and Y have values.
            get => _geomSchwerpunktXKoordinate;
            set => Set(ref _geomSchwerpunktXKoordinate, value);
        }

        [DBModel("double?")]
        public double? GeomSchwerpunktYKoordinate
        {
            get => _geomSchwerpunktYKoordinate;
            set => Set(ref _geomSchwerpunktYKoordinate, value);
        }

        /// <summary>
        /// String side of the pipe reference. EntityCloner copies this name but skips HaltungRef,
        /// whose type is a BusinessEntity, so a clone finds its pipe by name in the target system.
        /// </summary>
        [DBModel("string")]
        public string Haltung
        {
            get => GetRefName(nameof(HaltungRef));
            set => SetRefName(nameof(HaltungRef), value);
        }

        /// <summary>
        /// Reads and writes under the same key as Haltung, nameof(HaltungRef), so the two
        /// properties are one reference.
        /// </summary>
        [DBModel("RohrDO")]
        public RohrDO HaltungRef
        {
            get => GetRef<RohrDO>(nameof(HaltungRef));
            set => SetRef(nameof(HaltungRef), value);
        }

        [DBModel("string")]
        public string Parametersatz
        {
            get => GetRefName(nameof(ParametersatzRef));
            set => SetRefName(nameof(ParametersatzRef), value);
        }

        [DBModel("AbflussParameterDO")]
        public AbflussParameterDO ParametersatzRef
        {
            get => GetRef<AbflussParameterDO>(nameof(ParametersatzRef));
            set => SetRef(nameof(ParametersatzRef), value);
        }

        [DBModel("string")]
        public string Regenschreiber
        {
            get => GetRefName(nameof(RegenschreiberRef));
            set => SetRefName(nameof(RegenschreiberRef), value);
        }

        [DBModel("RegenschreiberDO")]
        public RegenschreiberDO RegenschreiberRef
        {
            get => GetRef<RegenschreiberDO>(nameof(RegenschreiberRef));
            set => SetRef(nameof(RegenschreiberRef), value);
        }

        [DBModel("string")]
        public string Regenwasserbehandlung
        {
            get => GetRefName(nameof(RegenwasserbehandlungRef));
            set => SetRefName(nameof(RegenwasserbehandlungRef), value);
        }

        [DBModel("RegenwasserbehandlungDO")]
        public RegenwasserbehandlungDO RegenwasserbehandlungRef
        {
            get => GetRef<RegenwasserbehandlungDO>(nameof(RegenwasserbehandlungRef));
            set => SetRef(nameof(RegenwasserbehandlungRef), value);
        }

        [DBModel("string")]
        public string Bodenklasse2D
        {
            get => GetRefName(nameof(Bodenklasse2DRef));
            set => SetRefName(nameof(Bodenklasse2DRef), value);
        }

        [DBModel("Bodenklasse2DDO")]
        public Bodenklasse2DDO Bodenklasse2DRef
        {
            get => GetRef<Bodenklasse2DDO>(nameof(Bodenklasse2DRef));
            set => SetRef(nameof(Bodenklasse2DRef), value);
        }

        /// <summary>The building (2D runoff obstacle) that this area drains onto.</summary>
        [DBModel("string")]
        public string Abfluss_2D_an_Gebaeude
        {
            get => GetRefName(nameof(Abfluss_2D_an_GebaeudeRef));
            set => SetRefName(nameof(Abfluss_2D_an_GebaeudeRef), value);
        }

        /// <summary>
        /// The target is an Abflusshindernis2DDO, an obstacle object, not another FlaecheDO.
        /// </summary>
        [DBModel("Abflusshindernis2DDO")]
        public Abflusshindernis2DDO Abfluss_2D_an_GebaeudeRef
        {
            get => GetRef<Abflusshindernis2DDO>(nameof(Abfluss_2D_an_GebaeudeRef));
            set => SetRef(nameof(Abfluss_2D_an_GebaeudeRef), value);
        }

        /// <summary>The single area that this area drains onto.</summary>
        [DBModel("string")]
        public string Einzelflaeche
        {
            get => GetRefName(nameof(EinzelflaecheRef));
            set => SetRefName(nameof(EinzelflaecheRef), value);
        }

        [DBModel("FlaecheDO")]
        public FlaecheDO EinzelflaecheRef
        {
            get => GetRef<FlaecheDO>(nameof(EinzelflaecheRef));
            set => SetRef(nameof(EinzelflaecheRef), value);
        }

        /// <summary>
        /// Gives an area without a drawn polygon a square of its size, centred on its stored centre
        /// or else on the middle of its pipe; without either nothing changes.
        /// </summary>
        public void UpdateFiktivgeometrie()
        {
            // A drawn polygon is kept, and a size of 0 or less gives no square, so in both cases
            // Geometry stays unchanged.
            if (IstPolygonalflaeche || Groesse <= 0)
            {
                return;
            }
            Coordinate centre;
            // Both coordinates are needed; if only one is set, the middle of the pipe is used
            // instead.
            if (GeomSchwerpunktXKoordinate.HasValue && GeomSchwerpunktYKoordinate.HasValue)
            {
                centre = new Coordinate(GeomSchwerpunktXKoordinate.Value, GeomSchwerpunktYKoordinate.Value);
            }
            else
            {
                // Without a referenced pipe, or with a pipe whose line is null or empty, there is
                // no centre, and Geometry stays as it is.
                LineString pipe = HaltungRef?.Geometry;
                if (pipe == null || pipe.IsEmpty)
                {
                    return;
                }
                // ExtractPoint at half the length returns the point halfway along the line. For a
                // bent pipe this point lies on the pipe, not on the straight line between its
                // ends.
                centre = new NetTopologySuite.LinearReferencing.LengthIndexedLine(pipe).ExtractPoint(pipe.Length / 2);
            }
            // Groesse times 10000 gives the area in square coordinate units, and its root is the
            // side length. Example: Groesse 0.25 gives 2500, a side of 50 and half 25. The square
            // spans the centre ±25, and its Area / 10000 is again 0.25.
            double half = Math.Sqrt(Groesse * 10000.0) / 2;
            GeometryFactory factory = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory();
            // The ring repeats its first coordinate as the fifth, because NTS polygon shells must
            // be closed; the corners run counter-clockwise.
            Polygon square = factory.CreatePolygon(new[]
            {
                new Coordinate(centre.X - half, centre.Y - half),
                new Coordinate(centre.X + half, centre.Y - half),
                new Coordinate(centre.X + half, centre.Y + half),
                new Coordinate(centre.X - half, centre.Y + half),
                new Coordinate(centre.X - half, centre.Y - half)
            });
            // The square is wrapped because Geometry is typed as MultiPolygon. IstPolygonalflaeche
            // stays false, so a later call rebuilds the square.
            Geometry = factory.CreateMultiPolygon(new[] { square });
        }
    }

    /// <summary>
    /// A modelling catchment area (GIPS); assigned to a pipe, split into single areas later.
    /// </summary>
    [DBModel("GipsEinzugsflaeche")]
    public class GipsEinzugsflaecheDO : FlaechenObjektDO, IFlaeche
    {
        private double? _befestigungsgrad;
        /// <summary>
        /// New instances start as catchment areas; EntityCloner then overwrites this default with
        /// the source's value.
        /// </summary>
        private bool _isEinzugsflaeche = true;

        /// <summary>Degree of sealing in percent; null while not determined.</summary>
        [DBModel("double?")]
        public double? Befestigungsgrad
        {
            get => _befestigungsgrad;
            set => Set(ref _befestigungsgrad, value);
        }

        [DBModel("bool")]
        public bool IsEinzugsflaeche
        {
            get => _isEinzugsflaeche;
            set => Set(ref _isEinzugsflaeche, value);
        }

        /// <summary>Size in ha, from the geometry; stored, never read back.</summary>
        [DBModel("double")]
        public double Groesse => (Geometry?.Area ?? 0) / 10000.0;

        /// <summary>
        /// Same name and Ref pair as FlaecheDO.Haltung, keyed by nameof(HaltungRef).
        /// </summary>
        [DBModel("string")]
        public string Haltung
        {
            get => GetRefName(nameof(HaltungRef));
            set => SetRefName(nameof(HaltungRef), value);
        }

        [DBModel("RohrDO")]
        public RohrDO HaltungRef
        {
            get => GetRef<RohrDO>(nameof(HaltungRef));
            set => SetRef(nameof(HaltungRef), value);
        }

        [DBModel("string")]
        public string Regenwasserbehandlung
        {
            get => GetRefName(nameof(RegenwasserbehandlungRef));
            set => SetRefName(nameof(RegenwasserbehandlungRef), value);
        }

        [DBModel("RegenwasserbehandlungDO")]
        public RegenwasserbehandlungDO RegenwasserbehandlungRef
        {
            get => GetRef<RegenwasserbehandlungDO>(nameof(RegenwasserbehandlungRef));
            set => SetRef(nameof(RegenwasserbehandlungRef), value);
        }
    }

    /// <summary>A building or other obstacle to the 2D surface flow.</summary>
    [DBModel("Abflusshindernis2D")]
    public class Abflusshindernis2DDO : SegmentklassenObjektDO
    {
    }

    /// <summary>A breakline of the 2D model (a line with a segment class).</summary>
    [DBModel("Bruchkante")]
    public class BruchkanteDO : ModellObjektDO, ILineGeometry, ISegmentklasse
    {
        /// <summary>
        /// A breakline holds a LineString, so it implements ILineGeometry, whereas the area classes
        /// implement IMultiPolygonGeometry.
        /// </summary>
        private LineString _geometry;

        [DBModel("NetTopologySuite.Geometries.LineString")]
        public LineString Geometry
        {
            get => _geometry;
            set => Set(ref _geometry, value);
        }

        public override Geometry GetGeometry() => Geometry;
    }

    /// <summary>
    /// Adds nothing to SegmentklassenObjektDO. Its own type and table name keep these objects apart
    /// in type lookups and in ExtranSystem.Merge, which matches by exact type.
    /// </summary>
    [DBModel("Modellgrenze2D")]
    public class Modellgrenze2DDO : SegmentklassenObjektDO
    {
    }

    [DBModel("Randbedingung")]
    public class RandbedingungDO : SegmentklassenObjektDO
    {
    }

    /// <summary>
    /// Derives from FlaechenObjektDO, not SegmentklassenObjektDO, so it is not an ISegmentklasse,
    /// though it still inherits the Segmentklasse reference from ModellObjektDO.
    /// </summary>
    [DBModel("Kontrollquerschnitt")]
    public class KontrollquerschnittDO : FlaechenObjektDO
    {
    }

    /// <summary>A terrain change (fill or cut) of the 2D model.</summary>
    [DBModel("Gelaendeaenderung")]
    public class GelaendeaenderungDO : FlaechenObjektDO
    {
        private bool _absolut;
        private double _hoehenaenderung;

        /// <summary>True: Hoehenaenderung is an absolute level; false: a change relative to the terrain.</summary>
        [DBModel("bool")]
        public bool Absolut
        {
            get => _absolut;
            set => Set(ref _absolut, value);
        }

        [DBModel("double")]
        public double Hoehenaenderung
        {
            get => _hoehenaenderung;
            set => Set(ref _hoehenaenderung, value);
        }
    }

    /// <summary>An external catchment that drains into a node.</summary>
    [DBModel("Aussengebiet")]
    public class AussengebietDO : FlaechenObjektDO
    {
        [DBModel("string")]
        public string Schacht
        {
            get => GetRefName(nameof(SchachtRef));
            set => SetRefName(nameof(SchachtRef), value);
        }

        /// <summary>
        /// Typed as KnotenDO, so any node can be the target, not only a SchachtDO.
        /// </summary>
        [DBModel("KnotenDO")]
        public KnotenDO SchachtRef
        {
            get => GetRef<KnotenDO>(nameof(SchachtRef));
            set => SetRef(nameof(SchachtRef), value);
        }
    }

    /// <summary>Stormwater treatment assigned to a pipe.</summary>
    [DBModel("Regenwasserbehandlung")]
    public class RegenwasserbehandlungDO : FlaechenObjektDO
    {
        [DBModel("string")]
        public string Haltung
        {
            get => GetRefName(nameof(HaltungRef));
            set => SetRefName(nameof(HaltungRef), value);
        }

        [DBModel("RohrDO")]
        public RohrDO HaltungRef
        {
            get => GetRef<RohrDO>(nameof(HaltungRef));
            set => SetRef(nameof(HaltungRef), value);
        }
    }
}
