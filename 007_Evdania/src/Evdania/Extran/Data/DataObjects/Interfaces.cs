/*
 * Declares the contracts that the network data objects share: what kind of NetTopologySuite
 * geometry an entity holds (point, line or multipolygon), drawn objects with a segment class,
 * areas draining to a pipe, and entities with a value table. The last three interfaces expose the
 * fields of separately stored extension records as flat properties, each prefixed with the
 * extension's name. KanteDO, for example, implements ILineGeometry, IHaltungLangzeitExt and
 * IHaltungVerlustExt, reading through to HaltungLangzeitExt and HaltungVerlustExt objects.
 */
using System.Collections.ObjectModel;
using Evdania.Basestructures;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>An entity whose geometry is a point.</summary>
    public interface IPunctualGeometry
    {
        /// <summary>
        /// The point geometry and the two nullable coordinates are separate members, so an
        /// implementer decides how they relate; a null coordinate is allowed by the contract.
        /// </summary>
        Point Geometry { get; set; }
        double? XKoordinate { get; set; }
        double? YKoordinate { get; set; }
    }

    /// <summary>An entity whose geometry is a line.</summary>
    public interface ILineGeometry
    {
        LineString Geometry { get; set; }
    }

    /// <summary>An entity whose geometry is a (multi) polygon.</summary>
    public interface IMultiPolygonGeometry
    {
        MultiPolygon Geometry { get; set; }
    }

    /// <summary>A drawn 2D object with a segment class.</summary>
    public interface IGeometrieObjekt
    {
        string Name { get; }
        /// <summary>
        /// The display text is a method beside Name, so it may differ from the plain name that
        /// identifies the object.
        /// </summary>
        string GetDisplayName();
        Geometry GetGeometry();
        /// <summary>The name of the segment class.</summary>
        string Segmentklasse { get; }
    }

    /// <summary>
    /// Adds no members; it only marks a geometry object as a segment class, so code can test for it
    /// by type.
    /// </summary>
    public interface ISegmentklasse : IGeometrieObjekt
    {
    }

    /// <summary>An area that drains to a pipe.</summary>
    public interface IFlaeche
    {
        string Name { get; }
        /// <summary>
        /// The pipe the area drains to; it can be reassigned, and nothing here requires it to be
        /// set.
        /// </summary>
        RohrDO HaltungRef { get; set; }
        MultiPolygon Geometry { get; set; }
    }

    /// <summary>An entity with a value table.</summary>
    public interface ITabelle
    {
        /// <summary>
        /// Each entry pairs a double key with a double value; the collection type is
        /// FullyObservableCollection, and the property itself can be replaced.
        /// </summary>
        FullyObservableCollection<EvdaniaKeyValuePair<double, double>> Tabelle { get; set; }
    }

    /// <summary>An entity whose value table has comments per row.</summary>
    public interface ITabelleKommentar : ITabelle
    {
    }


    /// <summary>
    /// The Schacht counterpart of IHaltungLangzeitExt: long-term limits and classes, each kept
    /// under the prefix SchachtLangzeitExt_.
    /// </summary>
    public interface ISchachtLangzeitExt
    {
        double? SchachtLangzeitExt_Bagatellgrenze { get; set; }
        double? SchachtLangzeitExt_Bezugsniveau { get; set; }
        EBebauungsklasse SchachtLangzeitExt_Bebauungsklasse { get; set; }
        int SchachtLangzeitExt_HydrZustandsklasse { get; set; }
        string SchachtLangzeitExt_Risikoklasse { get; set; }
        double? SchachtLangzeitExt_ZulUeberflutungshaeufigkeit { get; set; }
        double? SchachtLangzeitExt_ZulUeberstauhaeufigkeit { get; set; }
        double? SchachtLangzeitExt_ZulUeberstauvolumen { get; set; }
    }

    /// <summary>
    /// KanteDO forwards these three properties to a HaltungLangzeitExt record, creating it only
    /// when a value is written.
    /// </summary>
    public interface IHaltungLangzeitExt
    {
        EBebauungsklasse HaltungLangzeitExt_Bebauungsklasse { get; set; }
        int HaltungLangzeitExt_HydrZustandsklasse { get; set; }
        double? HaltungLangzeitExt_RegenspendeHaeufigkeit { get; set; }
    }

    /// <summary>
    /// The loss values of a pipe, mirrored one to one from the fields of HaltungVerlustExt.
    /// </summary>
    public interface IHaltungVerlustExt
    {
        int HaltungVerlustExt_EinzelrohrAnzahl { get; set; }
        double HaltungVerlustExt_EinzelrohrLaenge { get; set; }
        double HaltungVerlustExt_FaktorVoll { get; set; }
        int HaltungVerlustExt_HausAnschlAnzahl { get; set; }
        int HaltungVerlustExt_HausAnschlDurchmesser { get; set; }
        double HaltungVerlustExt_Rauheit_Alt { get; set; }
        double HaltungVerlustExt_RauheitRohr { get; set; }
        bool HaltungVerlustExt_Regelschacht { get; set; }
        int HaltungVerlustExt_RohrverbAnzahl { get; set; }
        int HaltungVerlustExt_StrassenEinlAnzahl { get; set; }
        int HaltungVerlustExt_StrassenEinlDurchmesser { get; set; }
        double HaltungVerlustExt_SummeRaubeiwert { get; set; }
        double HaltungVerlustExt_VerlBeiwEinzelrohr { get; set; }
        double HaltungVerlustExt_VerlBeiwertHausAnschl { get; set; }
        double HaltungVerlustExt_VerlBeiwertRohr { get; set; }
        double HaltungVerlustExt_VerlBeiwertRohrverb { get; set; }
        double HaltungVerlustExt_VerlBeiwertSchacht { get; set; }
        double HaltungVerlustExt_VerlBeiWertStrEinlauf { get; set; }
        double HaltungVerlustExt_VerlBeiwStroemZusammenfrng { get; set; }
        bool HaltungVerlustExt_VerwendeVBWStroemungsZF { get; set; }
        double HaltungVerlustExt_WinkelSchacht { get; set; }
    }
}
