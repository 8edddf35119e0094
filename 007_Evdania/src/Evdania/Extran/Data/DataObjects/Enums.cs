/*
 * Enumerations for the data objects, each with explicit member values, plus a threshold constant
 * for validation results. Because the values are explicit, reordering members leaves the numbers
 * unchanged. A field of any of these enums that was never set holds 0, which is always the first
 * member listed.
 */
namespace Evdania.Extran.Data.DataObjects
{
    public enum EKanalart
    {
        Mischwasser = 0,
        Regenwasser = 1,
        Schmutzwasser = 2,
        Stueber = 3
    }

    /// <summary>
    /// Type of FlaecheDO.Flaechentyp; its values run from 0 to 10 without gaps.
    /// </summary>
    public enum EFlaechentyp
    {
        GEBAEUDE = 0,
        Befestigt = 1,
        Unbefestigt = 2,
        Abflussflaeche = 3,
        STRASSE = 4,
        GRUENFLAECHE = 5,
        GEWAESSER = 6,
        Versickerungsflaeche = 7,
        Palette = 8,
        Streifen = 9,
        EZG_Ortsteil = 10
    }

    /// <summary>Kind of area a runoff parameter set applies to.</summary>
    public enum ETypFlaechenArt
    {
        Befestigt = 0,
        Unbefestigt = 1
    }

    /// <summary>
    /// Has the same members and values as ETypFlaechenArt; FlaecheDO.Typ uses this enum.
    /// </summary>
    public enum ETypFlaechenArt2
    {
        Befestigt = 0,
        Unbefestigt = 1
    }

    public enum EAuslasstyp
    {
        frei = 0,
        verbunden = 1
    }

    public enum ESegmentklasse
    {
        Einlauf = 0,
        WasserlinieVeraenderlich = 1,
        Wasserlinie = 2,
        Zufluss = 3
    }

    public enum EVersickerungselement
    {
        Mulde = 0,
        Schacht = 1,
        Keller = 2
    }

    /// <summary>Thresholds of validation results.</summary>
    public static class EValidateResult
    {
        /// <summary>From this type on, an operation must not be executed.</summary>
        public const Evdania.Basestructures.Enums.ValidationType ENotAllowedToExecute = Evdania.Basestructures.Enums.ValidationType.Error;
    }

    /// <summary>
    /// Keine is 0, so it is the value of any field of this type that was never set.
    /// </summary>
    public enum EBebauungsklasse
    {
        Keine = 0,
        Wohngebiet = 1,
        Gewerbegebiet = 2,
        Stadtzentrum = 3,
        Sonderbebauung = 4
    }
}
