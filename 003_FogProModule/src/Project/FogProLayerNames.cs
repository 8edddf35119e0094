/*
 * Translates between feature class names and localized layer names. Each feature class name is a
 * data object type name with its trailing two characters removed, so SchachtDO gives Schacht.
 * FeatureClassNames keys these strings by EFeatureClasses, and the private table maps the same
 * strings to resource texts. GetLayerName looks up forward and GetFeatureClassName searches
 * backward by value; both return false with a null out value when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Project;

internal static class FogProLayerNames
{
    /// <summary>
    /// The stored string follows the type, not the enum member: Haltung maps to Rohr, Einzelflaeche
    /// to Flaeche, Einzugsflaeche to GipsEinzugsflaeche and Modellgrenze to Modellgrenze2D. For
    /// example, Modellgrenze2DDO has 16 characters and Substring(0, 14) keeps Modellgrenze2D.
    /// Because nameof follows the identifier, renaming a type changes its stored name.
    /// </summary>
    internal static readonly Dictionary<EFeatureClasses, string> FeatureClassNames = new()
    {
        { EFeatureClasses.Notiz, nameof(NotizDO).Substring(0, nameof(NotizDO).Length - 2) },
        { EFeatureClasses.Strassenablauf, nameof(StrassenablaufDO).Substring(0, nameof(StrassenablaufDO).Length - 2) },
        { EFeatureClasses.Bruchkante, nameof(BruchkanteDO).Substring(0, nameof(BruchkanteDO).Length - 2) },
        { EFeatureClasses.Kontrollquerschnitt, nameof(KontrollquerschnittDO).Substring(0, nameof(KontrollquerschnittDO).Length - 2) },
        { EFeatureClasses.Detailgebiet, nameof(DetailgebietDO).Substring(0, nameof(DetailgebietDO).Length - 2) },
        { EFeatureClasses.Modellgrenze, nameof(Modellgrenze2DDO).Substring(0, nameof(Modellgrenze2DDO).Length - 2) },
        { EFeatureClasses.Randbedingung, nameof(RandbedingungDO).Substring(0, nameof(RandbedingungDO).Length - 2) },
        { EFeatureClasses.Schacht, nameof(SchachtDO).Substring(0, nameof(SchachtDO).Length - 2) },
        { EFeatureClasses.Speicherschacht, nameof(SpeicherschachtDO).Substring(0, nameof(SpeicherschachtDO).Length - 2) },
        { EFeatureClasses.Versickerungselement, nameof(VersickerungselementDO).Substring(0, nameof(VersickerungselementDO).Length - 2) },
        { EFeatureClasses.Auslass, nameof(AuslassDO).Substring(0, nameof(AuslassDO).Length - 2) },
        { EFeatureClasses.Haltung, nameof(RohrDO).Substring(0, nameof(RohrDO).Length - 2) },
        { EFeatureClasses.Pumpe, nameof(PumpeDO).Substring(0, nameof(PumpeDO).Length - 2) },
        { EFeatureClasses.Wehr, nameof(WehrDO).Substring(0, nameof(WehrDO).Length - 2) },
        { EFeatureClasses.GrundSeitenauslass, nameof(GrundSeitenauslassDO).Substring(0, nameof(GrundSeitenauslassDO).Length - 2) },
        { EFeatureClasses.Schieber, nameof(SchieberDO).Substring(0, nameof(SchieberDO).Length - 2) },
        { EFeatureClasses.Drossel, nameof(DrosselDO).Substring(0, nameof(DrosselDO).Length - 2) },
        { EFeatureClasses.QRegler, nameof(QReglerDO).Substring(0, nameof(QReglerDO).Length - 2) },
        { EFeatureClasses.HRegler, nameof(HReglerDO).Substring(0, nameof(HReglerDO).Length - 2) },
        { EFeatureClasses.Bauwerk, nameof(BauwerkDO).Substring(0, nameof(BauwerkDO).Length - 2) },
        { EFeatureClasses.Aussengebiet, nameof(AussengebietDO).Substring(0, nameof(AussengebietDO).Length - 2) },
        { EFeatureClasses.Regenschreiber, nameof(RegenschreiberDO).Substring(0, nameof(RegenschreiberDO).Length - 2) },
        { EFeatureClasses.Regenwasserbehandlung, nameof(RegenwasserbehandlungDO).Substring(0, nameof(RegenwasserbehandlungDO).Length - 2) },
        { EFeatureClasses.Einzeleinleiter, nameof(EinzeleinleiterDO).Substring(0, nameof(EinzeleinleiterDO).Length - 2) },
        { EFeatureClasses.Einzelflaeche, nameof(FlaecheDO).Substring(0, nameof(FlaecheDO).Length - 2) },
        { EFeatureClasses.Abflusshindernis2D, nameof(Abflusshindernis2DDO).Substring(0, nameof(Abflusshindernis2DDO).Length - 2) },
        { EFeatureClasses.Gelaendeaenderung, nameof(GelaendeaenderungDO).Substring(0, nameof(GelaendeaenderungDO).Length - 2) },
        { EFeatureClasses.Einzugsflaeche, nameof(GipsEinzugsflaecheDO).Substring(0, nameof(GipsEinzugsflaecheDO).Length - 2) },
    };
    
    /// <summary>
    /// Keys are the same stripped strings as the values of FeatureClassNames, each paired with its
    /// resource text. The texts are read once when the class initializes, so later lookups keep the
    /// culture active at that moment. The collection initializer calls Add, so a repeated key would
    /// throw during type initialization.
    /// </summary>
    private static Dictionary<string, string> _layerNameByFeatureClassName = new Dictionary<string, string>
    {
        { nameof(NotizDO).Substring(0, nameof(NotizDO).Length - 2), Properties.Resources.Notiz },
        { nameof(StrassenablaufDO).Substring(0, nameof(StrassenablaufDO).Length - 2), Properties.Resources.Strassenablauf },
        { nameof(BruchkanteDO).Substring(0, nameof(BruchkanteDO).Length - 2), Properties.Resources.Bruchkante },
        { nameof(KontrollquerschnittDO).Substring(0, nameof(KontrollquerschnittDO).Length - 2), Properties.Resources.Kontrollquerschnitt },
        { nameof(DetailgebietDO).Substring(0, nameof(DetailgebietDO).Length - 2), Properties.Resources.Detailgebiet },
        { nameof(Modellgrenze2DDO).Substring(0, nameof(Modellgrenze2DDO).Length - 2), Properties.Resources.Modellgrenze },
        { nameof(RandbedingungDO).Substring(0, nameof(RandbedingungDO).Length - 2), Properties.Resources.Randbedingung },
        { nameof(SchachtDO).Substring(0, nameof(SchachtDO).Length - 2), Properties.Resources.Schacht },
        { nameof(SpeicherschachtDO).Substring(0, nameof(SpeicherschachtDO).Length - 2), Properties.Resources.Speicherschacht },
        { nameof(VersickerungselementDO).Substring(0, nameof(VersickerungselementDO).Length - 2), Properties.Resources.Versickerungselement },
        { nameof(AuslassDO).Substring(0, nameof(AuslassDO).Length - 2), Properties.Resources.Auslass },
        { nameof(RohrDO).Substring(0, nameof(RohrDO).Length - 2), Properties.Resources.Haltung },
        { nameof(PumpeDO).Substring(0, nameof(PumpeDO).Length - 2), Properties.Resources.Pumpe },
        { nameof(WehrDO).Substring(0, nameof(WehrDO).Length - 2), Properties.Resources.Wehr },
        { nameof(GrundSeitenauslassDO).Substring(0, nameof(GrundSeitenauslassDO).Length - 2), Properties.Resources.GrundSeitenauslass },
        { nameof(SchieberDO).Substring(0, nameof(SchieberDO).Length - 2), Properties.Resources.Schieber },
        { nameof(DrosselDO).Substring(0, nameof(DrosselDO).Length - 2), Properties.Resources.Drossel },
        { nameof(QReglerDO).Substring(0, nameof(QReglerDO).Length - 2), Properties.Resources.QRegler },
        { nameof(HReglerDO).Substring(0, nameof(HReglerDO).Length - 2), Properties.Resources.HRegler },
        { nameof(BauwerkDO).Substring(0, nameof(BauwerkDO).Length - 2), Properties.Resources.Bauwerk },
        { nameof(AussengebietDO).Substring(0, nameof(AussengebietDO).Length - 2), Properties.Resources.Aussengebiet },
        { nameof(RegenschreiberDO).Substring(0, nameof(RegenschreiberDO).Length - 2), Properties.Resources.Regenschreiber },
        { nameof(RegenwasserbehandlungDO).Substring(0, nameof(RegenwasserbehandlungDO).Length - 2), Properties.Resources.Regenwasserbehandlung },
        { nameof(EinzeleinleiterDO).Substring(0, nameof(EinzeleinleiterDO).Length - 2), Properties.Resources.Einzeleinleiter },
        { nameof(FlaecheDO).Substring(0, nameof(FlaecheDO).Length - 2), Properties.Resources.Einzelflaeche },
        { nameof(Abflusshindernis2DDO).Substring(0, nameof(Abflusshindernis2DDO).Length - 2), Properties.Resources.Abflusshindernis2D },
        { nameof(GelaendeaenderungDO).Substring(0, nameof(GelaendeaenderungDO).Length - 2), Properties.Resources.Gelaendeaenderung },
        { nameof(GipsEinzugsflaecheDO).Substring(0, nameof(GipsEinzugsflaecheDO).Length - 2), Properties.Resources.Einzugsflaeche },
    };

    /// <summary>
    /// Exact, case-sensitive match on the stripped name: Rohr yields the Haltung text, while RohrDO
    /// or rohr yields false with layerName left null.
    /// </summary>
    public static bool GetLayerName(string featureClassName, out string layerName)
    {
        layerName = null;
        if (!_layerNameByFeatureClassName.ContainsKey(featureClassName))
        {
            return false;
        }

        layerName = _layerNameByFeatureClassName[featureClassName];
        return true;
    }

    /// <summary>
    /// Reverse lookup by scanning the values; if two resource texts were equal, the first one in
    /// enumeration order would decide which feature class name is returned.
    /// </summary>
    public static bool GetFeatureClassName(string layerName, out string featureClassName)
    {
        featureClassName = null;
        if (!_layerNameByFeatureClassName.Values.Contains(layerName))
        {
            return false;
        }

        // Keys and Values of the same unmodified Dictionary enumerate in matching order, so the
        // position of the text in Values selects its key.
        int index = _layerNameByFeatureClassName.Values.ToList().IndexOf(layerName);
        featureClassName = _layerNameByFeatureClassName.Keys.ToList()[index];
        return true;
    }
}
