/*
 * Models a network edge as a line between an upper and a lower node, with material, canal type,
 * invert levels and profile dimensions layered through the abstract subclasses. Each node can be
 * set by name or by reference; both views share one reference slot, and every setter first records
 * the previous name and whether the line was bent, then redraws the line straight between the
 * nodes unless it was bent. Long-term and loss values live in separate extension records (tables
 * HaltungLangzeit and HaltungVerlust) that reads never create and writes create on demand. Invert
 * levels at an end come from the edge's own nullable value, falling back to the node's level and
 * finally 0.
 */
using System;
using System.Collections.Generic;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Simulation;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// An edge of the network between an upper and a lower node (pipe, weir, pump, ...).
    /// </summary>
    public abstract class KanteDO : ElementDO, ILineGeometry, IHaltungLangzeitExt, IHaltungVerlustExt
    {
        /// <summary>
        /// One shared factory built with default settings; UpdateGeometry uses it to build every
        /// straight line.
        /// </summary>
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private LineString _geometry;
        private string _material;
        private EKanalart _kanalart;

        [DBModel("NetTopologySuite.Geometries.LineString")]
        public LineString Geometry
        {
            get => _geometry;
            set => Set(ref _geometry, value);
        }

        /// <summary>
        /// Exposes the line through the base class's general geometry accessor.
        /// </summary>
        public override Geometry GetGeometry() => Geometry;

        /// <summary>Name of the upper node.</summary>
        [DBModel("string")]
        public string SchachtOben
        {
            // The name and the reference are two views of the same slot, keyed by
            // nameof(SchachtObenRef), so setting either one changes both.
            get => GetRefName(nameof(SchachtObenRef));
            set
            {
                // The order matters: the old name and the bend state must be captured before the
                // slot changes, and FollowNodes then reads the bend state just recorded to decide
                // whether to redraw.
                RememberBeforeNodeChange(true);
                SetRefName(nameof(SchachtObenRef), value);
                FollowNodes();
                // The name setter notifies under its own name; the reference setter below names
                // SchachtOben explicitly, because its name view changed too.
                OnPropertyChanged();
            }
        }

        [DBModel("KnotenDO")]
        public KnotenDO SchachtObenRef
        {
            get => GetRef<KnotenDO>(nameof(SchachtObenRef));
            set
            {
                RememberBeforeNodeChange(true);
                SetRef(nameof(SchachtObenRef), value);
                FollowNodes();
                OnPropertyChanged(nameof(SchachtOben));
            }
        }

        /// <summary>Name of the lower node.</summary>
        [DBModel("string")]
        public string SchachtUnten
        {
            get => GetRefName(nameof(SchachtUntenRef));
            set
            {
                // Same sequence as the upper node, with false so that SchachtUntenOld is the value
                // recorded.
                RememberBeforeNodeChange(false);
                SetRefName(nameof(SchachtUntenRef), value);
                FollowNodes();
                OnPropertyChanged();
            }
        }

        [DBModel("KnotenDO")]
        public KnotenDO SchachtUntenRef
        {
            get => GetRef<KnotenDO>(nameof(SchachtUntenRef));
            set
            {
                RememberBeforeNodeChange(false);
                SetRef(nameof(SchachtUntenRef), value);
                FollowNodes();
                OnPropertyChanged(nameof(SchachtUnten));
            }
        }

        /// <summary>The upper node's name before its last change.</summary>
        public string SchachtObenOld { get; private set; }

        /// <summary>The lower node's name before its last change.</summary>
        public string SchachtUntenOld { get; private set; }

        /// <summary>True if the geometry had inner vertices before the last change of a node.</summary>
        public bool WasHaltungMitKnick { get; private set; }

        /// <summary>
        /// Captures the state before a node change; oben selects which old name is stored, while
        /// the bend flag is refreshed in either case.
        /// </summary>
        private void RememberBeforeNodeChange(bool oben)
        {
            if (oben)
            {
                SchachtObenOld = SchachtOben;
            }
            else
            {
                SchachtUntenOld = SchachtUnten;
            }
            // More than two points means inner vertices: a 2-point line gives false, a 4-point
            // line gives true. A null geometry counts as straight, so an edge that has no line yet
            // is drawn as soon as both nodes are known.
            WasHaltungMitKnick = Geometry != null && Geometry.NumPoints > 2;
        }

        /// <summary>
        /// A straight (or not yet drawn) edge keeps running from node to node when a node changes;
        /// a bent one keeps its vertices until its owner rebuilds it (see WasHaltungMitKnick).
        /// </summary>
        private void FollowNodes()
        {
            // A bent edge keeps its vertices untouched, so its endpoints can stay at the old node
            // position until UpdateGeometry is called directly.
            if (!WasHaltungMitKnick)
            {
                UpdateGeometry();
            }
        }

        [DBModel("string")]
        public string Material
        {
            get => _material;
            set => Set(ref _material, value);
        }

        [DBModel("EKanalart")]
        public EKanalart Kanalart
        {
            get => _kanalart;
            set => Set(ref _kanalart, value);
        }

        /// <summary>
        /// Rebuilds the geometry as a straight line from the upper to the lower node; inner
        /// vertices are lost. Without both node positions the geometry is left as it is.
        /// </summary>
        public virtual void UpdateGeometry()
        {
            Point oben = SchachtObenRef?.Geometry;
            Point unten = SchachtUntenRef?.Geometry;
            // If either node or its point is missing, nothing changes: the old line and the bend
            // flag both stay as they were.
            if (oben == null || unten == null)
            {
                return;
            }
            // The coordinates are copied, so the line does not share Coordinate objects with the
            // node points; a later in-place change to a node point leaves the line alone.
            Geometry = Factory.CreateLineString(new[] { oben.Coordinate.Copy(), unten.Coordinate.Copy() });
            // After a straight redraw the edge counts as unbent, so later node changes redraw it
            // again.
            WasHaltungMitKnick = false;
        }

        /// <summary>
        /// Copies the edge into the given system through the base CloneTo, typed as KanteDO.
        /// </summary>
        public KanteDO Clone(ExtranSystem system) => CloneTo<KanteDO>(system);

        /// <summary>
        /// The invert level at the upper (oben = true) or lower end: that of the edge where it has
        /// one, else that of the node; 0 if neither is known.
        /// </summary>
        public virtual double GetRohrSohle(bool oben)
        {
            // The base rule, used directly or as the fallback in KanteSohleDO: take the level from
            // the node at the requested end.
            KnotenDO knoten = oben ? SchachtObenRef : SchachtUntenRef;
            // Yields 0 when there is no node reference at that end, or when it gives no level.
            return knoten?.Sohlhoehe0 ?? 0;
        }

        public override void Validate(List<ValidateResult> results)
        {
            base.Validate(results);
            // Adds a single error even when both nodes are missing; the checks of the base class
            // run first.
            if (SchachtObenRef == null || SchachtUntenRef == null)
            {
                results.Add(new ValidateResult
                {
                    Typ = Enums.ValidationType.Error,
                    Message = "Kante ohne oberen oder unteren Knoten",
                    Objekttyp = TypeDisplayName,
                    Objektname = Name
                });
            }
        }

        #region IHaltungLangzeitExt

        /// <summary>
        /// Reads pass false, so they never create the extension and fall back to defaults (a fresh
        /// edge reads 0 here and gains no record); writes pass true, creating the record on the
        /// first set.
        /// </summary>
        public EBebauungsklasse HaltungLangzeitExt_Bebauungsklasse { get => GetExtension<HaltungLangzeitExt>(false)?.Bebauungsklasse ?? default; set => GetExtension<HaltungLangzeitExt>(true).Bebauungsklasse = value; }
        public int HaltungLangzeitExt_HydrZustandsklasse { get => GetExtension<HaltungLangzeitExt>(false)?.HydrZustandsklasse ?? 0; set => GetExtension<HaltungLangzeitExt>(true).HydrZustandsklasse = value; }
        /// <summary>
        /// Without an extension record this reads null, not 0.
        /// </summary>
        public double? HaltungLangzeitExt_RegenspendeHaeufigkeit { get => GetExtension<HaltungLangzeitExt>(false)?.RegenspendeHaeufigkeit; set => GetExtension<HaltungLangzeitExt>(true).RegenspendeHaeufigkeit = value; }

        #endregion

        #region IHaltungVerlustExt

        /// <summary>
        /// Shorthand for the loss extension: false only looks it up, true creates it if absent.
        /// </summary>
        private HaltungVerlustExt V(bool create) => GetExtension<HaltungVerlustExt>(create);

        /// <summary>
        /// Every loss property below follows one pattern: read without creating, with a default of
        /// 0 or false, and write with creation.
        /// </summary>
        public int HaltungVerlustExt_EinzelrohrAnzahl { get => V(false)?.EinzelrohrAnzahl ?? 0; set => V(true).EinzelrohrAnzahl = value; }
        public double HaltungVerlustExt_EinzelrohrLaenge { get => V(false)?.EinzelrohrLaenge ?? 0; set => V(true).EinzelrohrLaenge = value; }
        public double HaltungVerlustExt_FaktorVoll { get => V(false)?.FaktorVoll ?? 0; set => V(true).FaktorVoll = value; }
        public int HaltungVerlustExt_HausAnschlAnzahl { get => V(false)?.HausAnschlAnzahl ?? 0; set => V(true).HausAnschlAnzahl = value; }
        public int HaltungVerlustExt_HausAnschlDurchmesser { get => V(false)?.HausAnschlDurchmesser ?? 0; set => V(true).HausAnschlDurchmesser = value; }
        public double HaltungVerlustExt_Rauheit_Alt { get => V(false)?.Rauheit_Alt ?? 0; set => V(true).Rauheit_Alt = value; }
        public double HaltungVerlustExt_RauheitRohr { get => V(false)?.RauheitRohr ?? 0; set => V(true).RauheitRohr = value; }
        public bool HaltungVerlustExt_Regelschacht { get => V(false)?.Regelschacht ?? false; set => V(true).Regelschacht = value; }
        public int HaltungVerlustExt_RohrverbAnzahl { get => V(false)?.RohrverbAnzahl ?? 0; set => V(true).RohrverbAnzahl = value; }
        public int HaltungVerlustExt_StrassenEinlAnzahl { get => V(false)?.StrassenEinlAnzahl ?? 0; set => V(true).StrassenEinlAnzahl = value; }
        public int HaltungVerlustExt_StrassenEinlDurchmesser { get => V(false)?.StrassenEinlDurchmesser ?? 0; set => V(true).StrassenEinlDurchmesser = value; }
        public double HaltungVerlustExt_SummeRaubeiwert { get => V(false)?.SummeRaubeiwert ?? 0; set => V(true).SummeRaubeiwert = value; }
        public double HaltungVerlustExt_VerlBeiwEinzelrohr { get => V(false)?.VerlBeiwEinzelrohr ?? 0; set => V(true).VerlBeiwEinzelrohr = value; }
        public double HaltungVerlustExt_VerlBeiwertHausAnschl { get => V(false)?.VerlBeiwertHausAnschl ?? 0; set => V(true).VerlBeiwertHausAnschl = value; }
        public double HaltungVerlustExt_VerlBeiwertRohr { get => V(false)?.VerlBeiwertRohr ?? 0; set => V(true).VerlBeiwertRohr = value; }
        public double HaltungVerlustExt_VerlBeiwertRohrverb { get => V(false)?.VerlBeiwertRohrverb ?? 0; set => V(true).VerlBeiwertRohrverb = value; }
        public double HaltungVerlustExt_VerlBeiwertSchacht { get => V(false)?.VerlBeiwertSchacht ?? 0; set => V(true).VerlBeiwertSchacht = value; }
        public double HaltungVerlustExt_VerlBeiWertStrEinlauf { get => V(false)?.VerlBeiWertStrEinlauf ?? 0; set => V(true).VerlBeiWertStrEinlauf = value; }
        public double HaltungVerlustExt_VerlBeiwStroemZusammenfrng { get => V(false)?.VerlBeiwStroemZusammenfrng ?? 0; set => V(true).VerlBeiwStroemZusammenfrng = value; }
        public bool HaltungVerlustExt_VerwendeVBWStroemungsZF { get => V(false)?.VerwendeVBWStroemungsZF ?? false; set => V(true).VerwendeVBWStroemungsZF = value; }
        public double HaltungVerlustExt_WinkelSchacht { get => V(false)?.WinkelSchacht ?? 0; set => V(true).WinkelSchacht = value; }

        #endregion
    }

    /// <summary>An edge with invert levels at both ends.</summary>
    public abstract class KanteSohleDO : KanteDO
    {
        /// <summary>
        /// Null means the edge has no level of its own at that end; GetRohrSohle then falls back to
        /// the node.
        /// </summary>
        private double? _sohlhoeheObenNullable;
        private double? _sohlhoeheUntenNullable;

        [DBModel("double?")]
        public double? SohlhoeheObenNullable
        {
            get => _sohlhoeheObenNullable;
            // The non-nullable view is notified only when Set reports a change.
            set { if (Set(ref _sohlhoeheObenNullable, value)) { OnPropertyChanged(nameof(SohlhoeheOben)); } }
        }

        [DBModel("double?")]
        public double? SohlhoeheUntenNullable
        {
            get => _sohlhoeheUntenNullable;
            set { if (Set(ref _sohlhoeheUntenNullable, value)) { OnPropertyChanged(nameof(SohlhoeheUnten)); } }
        }

        public double SohlhoeheOben
        {
            // Null reads as 0, but writing through this view always stores a value, so an edge set
            // to 0 here no longer falls back to the node level.
            get => SohlhoeheObenNullable ?? 0;
            set => SohlhoeheObenNullable = value;
        }

        public double SohlhoeheUnten
        {
            get => SohlhoeheUntenNullable ?? 0;
            set => SohlhoeheUntenNullable = value;
        }

        /// <summary>
        /// Identical to SohlhoeheOben; the null-to-0 mapping already happens there.
        /// </summary>
        public double SohlhoeheObenOr0 => SohlhoeheOben;

        public double SohlhoeheUntenOr0 => SohlhoeheUnten;

        public override double GetRohrSohle(bool oben)
        {
            // Example: the upper level is null and the upper node gives 12.3, so 12.3 is returned;
            // the lower level is 11.8, so 11.8 is returned whatever the node holds.
            double? sohle = oben ? SohlhoeheObenNullable : SohlhoeheUntenNullable;
            return sohle ?? base.GetRohrSohle(oben);
        }
    }

    /// <summary>An edge with a cross-section profile.</summary>
    public abstract class KanteProfilDO : KanteSohleDO
    {
        private EProfiltyp _profiltyp;
        private double _geometrie1;
        private double _geometrie2;

        [DBModel("EProfiltyp")]
        public EProfiltyp Profiltyp
        {
            get => _profiltyp;
            set => Set(ref _profiltyp, value);
        }

        /// <summary>Profile height in m.</summary>
        [DBModel("double")]
        public double Geometrie1
        {
            get => _geometrie1;
            // Geometrie1MM is derived from this value, so it is notified whenever the height
            // changes.
            set { if (Set(ref _geometrie1, value)) { OnPropertyChanged(nameof(Geometrie1MM)); } }
        }

        /// <summary>Profile width in m (0: same as the height).</summary>
        [DBModel("double")]
        public double Geometrie2
        {
            get => _geometrie2;
            set => Set(ref _geometrie2, value);
        }

        /// <summary>Profile height in mm.</summary>
        public double Geometrie1MM
        {
            // The height is stored in metres, so 0.3 reads as 300 mm and writing 500 stores 0.5.
            get => Geometrie1 * 1000.0;
            set => Geometrie1 = value / 1000.0;
        }

        /// <summary>Profile height in mm, null without a profile.</summary>
        public double? GetProfilHoeheMM() => Geometrie1 > 0 ? Geometrie1 * 1000.0 : null;

        /// <summary>Profile width in m, null without a profile; a circle is as wide as high.</summary>
        public double? GetProfilBreite()
        {
            // Example: a width of 0.6 returns 0.6; a width of 0 with a height of 0.4 returns 0.4;
            // if neither is positive, the result is null.
            if (Geometrie2 > 0)
            {
                return Geometrie2;
            }
            return Geometrie1 > 0 ? Geometrie1 : null;
        }

        /// <summary>The short name of a profile type (e.g. "DN" for a circle).</summary>
        public static string ProfilKuerzel(EProfiltyp typ, bool lang)
        {
            // lang picks the long name over the short one; every type not listed here, including
            // undefined enum values, falls to Sonderprofil or "S".
            switch (typ)
            {
                case EProfiltyp.kreisrund: return lang ? "Kreisprofil" : "DN";
                case EProfiltyp.Eiprofil: return lang ? "Eiprofil" : "Ei";
                case EProfiltyp.Maulprofil: return lang ? "Maulprofil" : "Maul";
                case EProfiltyp.Rechteck: return lang ? "Rechteckprofil" : "R";
                default: return lang ? "Sonderprofil" : "S";
            }
        }
    }

    /// <summary>Loss values of a pipe (table HaltungVerlust).</summary>
    [DBModel("HaltungVerlust")]
    public class HaltungVerlustExt
    {
        /// <summary>
        /// Row key of the HaltungVerlust table.
        /// </summary>
        [DBModel("int")]
        public int Id { get; set; }

        [DBModel("int")]
        public int EinzelrohrAnzahl { get; set; }
        [DBModel("double")]
        public double EinzelrohrLaenge { get; set; }
        [DBModel("double")]
        public double FaktorVoll { get; set; }
        [DBModel("int")]
        public int HausAnschlAnzahl { get; set; }
        [DBModel("int")]
        public int HausAnschlDurchmesser { get; set; }
        [DBModel("double")]
        public double Rauheit_Alt { get; set; }
        [DBModel("double")]
        public double RauheitRohr { get; set; }
        [DBModel("bool")]
        public bool Regelschacht { get; set; }
        [DBModel("int")]
        public int RohrverbAnzahl { get; set; }
        [DBModel("int")]
        public int StrassenEinlAnzahl { get; set; }
        [DBModel("int")]
        public int StrassenEinlDurchmesser { get; set; }
        [DBModel("double")]
        public double SummeRaubeiwert { get; set; }
        [DBModel("double")]
        public double VerlBeiwEinzelrohr { get; set; }
        [DBModel("double")]
        public double VerlBeiwertHausAnschl { get; set; }
        [DBModel("double")]
        public double VerlBeiwertRohr { get; set; }
        [DBModel("double")]
        public double VerlBeiwertRohrverb { get; set; }
        [DBModel("double")]
        public double VerlBeiwertSchacht { get; set; }
        [DBModel("double")]
        public double VerlBeiWertStrEinlauf { get; set; }
        [DBModel("double")]
        public double VerlBeiwStroemZusammenfrng { get; set; }
        [DBModel("bool")]
        public bool VerwendeVBWStroemungsZF { get; set; }
        [DBModel("double")]
        public double WinkelSchacht { get; set; }
    }

    /// <summary>Long-term simulation values of a pipe (table HaltungLangzeit).</summary>
    [DBModel("HaltungLangzeit")]
    public class HaltungLangzeitExt
    {
        /// <summary>
        /// Row key of the HaltungLangzeit table.
        /// </summary>
        [DBModel("int")]
        public int Id { get; set; }

        [DBModel("EBebauungsklasse")]
        public EBebauungsklasse Bebauungsklasse { get; set; }
        [DBModel("int")]
        public int HydrZustandsklasse { get; set; }
        /// <summary>
        /// Nullable, unlike the other two fields, so an unset frequency stays distinguishable from
        /// 0.
        /// </summary>
        [DBModel("double?")]
        public double? RegenspendeHaeufigkeit { get; set; }
    }
}
