/*
 * Holds the settings of one 2D model generator run. These are two directory names, a default soil
 * class name, switches for which inputs to use, and numeric lengths, distances and tolerances.
 * Each property stores its value through Set, like the other data objects. Validate adds to the
 * base results an error for a blank model directory and one for a resolution not above 0. The
 * other values are not checked here.
 */
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>The settings of one run of the 2D model generator.</summary>
    [DBModel("Modellgeneratorparametersatz")]
    public class ModellgeneratorparametersatzDO : ParameterDO
    {
        /// <summary>
        /// Strings start null, so a new parameter set has no model directory and fails Validate
        /// until one is set.
        /// </summary>
        private string _nameModellVerzeichnis;
        private string _hoehendatenVerzeichnis;
        private string _standardBodenklasse2D;
        /// <summary>
        /// Every switch starts false.
        /// </summary>
        private bool _abflussbildung_2D;
        private bool _bruchkanten;
        private bool _detailgebiete;
        private bool _gebaeude;
        private bool _gebaeudeAlsErhoehung;
        private bool _kontrollquerschnitte;
        private bool _massnahmen;
        private bool _randbedingungen;
        private bool _strasseneinlaeufe;
        /// <summary>
        /// Numbers start at 0. With Aufloesung at 0 a new set fails Validate, while a zero
        /// GewuenschteZellgroesse or Glaettungsweite still passes.
        /// </summary>
        private double _abstandStuetzpunkte;
        private double _anomalieToleranzHoehenpunkte;
        private double _aufloesung;
        private double _fangDistanzKnotenKante;
        private double _fangDistanzKnotenKnoten;
        private double _generalisierungslaenge;
        private double _generalisierungslaengeBk;
        private double _gewuenschteZellgroesse;
        private double _glaettungslaenge;
        private double _glaettungsmassSenken;
        private double _glaettungsweite;
        private double _ungenauigkeitBordsteinkanten;

        [DBModel("string")] public string NameModellVerzeichnis { get => _nameModellVerzeichnis; set => Set(ref _nameModellVerzeichnis, value); }
        [DBModel("string")] public string HoehendatenVerzeichnis { get => _hoehendatenVerzeichnis; set => Set(ref _hoehendatenVerzeichnis, value); }
        [DBModel("string")] public string StandardBodenklasse2D { get => _standardBodenklasse2D; set => Set(ref _standardBodenklasse2D, value); }
        [DBModel("bool")] public bool Abflussbildung_2D { get => _abflussbildung_2D; set => Set(ref _abflussbildung_2D, value); }
        [DBModel("bool")] public bool Bruchkanten { get => _bruchkanten; set => Set(ref _bruchkanten, value); }
        [DBModel("bool")] public bool Detailgebiete { get => _detailgebiete; set => Set(ref _detailgebiete, value); }
        [DBModel("bool")] public bool Gebaeude { get => _gebaeude; set => Set(ref _gebaeude, value); }
        [DBModel("bool")] public bool GebaeudeAlsErhoehung { get => _gebaeudeAlsErhoehung; set => Set(ref _gebaeudeAlsErhoehung, value); }
        [DBModel("bool")] public bool Kontrollquerschnitte { get => _kontrollquerschnitte; set => Set(ref _kontrollquerschnitte, value); }
        [DBModel("bool")] public bool Massnahmen { get => _massnahmen; set => Set(ref _massnahmen, value); }
        [DBModel("bool")] public bool Randbedingungen { get => _randbedingungen; set => Set(ref _randbedingungen, value); }
        [DBModel("bool")] public bool Strasseneinlaeufe { get => _strasseneinlaeufe; set => Set(ref _strasseneinlaeufe, value); }
        [DBModel("double")] public double AbstandStuetzpunkte { get => _abstandStuetzpunkte; set => Set(ref _abstandStuetzpunkte, value); }
        [DBModel("double")] public double AnomalieToleranzHoehenpunkte { get => _anomalieToleranzHoehenpunkte; set => Set(ref _anomalieToleranzHoehenpunkte, value); }
        /// <summary>
        /// Aufloesung is the only number Validate checks.
        /// </summary>
        [DBModel("double")] public double Aufloesung { get => _aufloesung; set => Set(ref _aufloesung, value); }
        [DBModel("double")] public double FangDistanzKnotenKante { get => _fangDistanzKnotenKante; set => Set(ref _fangDistanzKnotenKante, value); }
        [DBModel("double")] public double FangDistanzKnotenKnoten { get => _fangDistanzKnotenKnoten; set => Set(ref _fangDistanzKnotenKnoten, value); }
        [DBModel("double")] public double Generalisierungslaenge { get => _generalisierungslaenge; set => Set(ref _generalisierungslaenge, value); }
        [DBModel("double")] public double GeneralisierungslaengeBk { get => _generalisierungslaengeBk; set => Set(ref _generalisierungslaengeBk, value); }
        [DBModel("double")] public double GewuenschteZellgroesse { get => _gewuenschteZellgroesse; set => Set(ref _gewuenschteZellgroesse, value); }
        [DBModel("double")] public double Glaettungslaenge { get => _glaettungslaenge; set => Set(ref _glaettungslaenge, value); }
        [DBModel("double")] public double GlaettungsmassSenken { get => _glaettungsmassSenken; set => Set(ref _glaettungsmassSenken, value); }
        [DBModel("double")] public double Glaettungsweite { get => _glaettungsweite; set => Set(ref _glaettungsweite, value); }
        [DBModel("double")] public double UngenauigkeitBordsteinkanten { get => _ungenauigkeitBordsteinkanten; set => Set(ref _ungenauigkeitBordsteinkanten, value); }

        public override void Validate(System.Collections.Generic.List<ValidateResult> results)
        {
            // Base checks run first, so their results come before the two added here.
            base.Validate(results);
            // Null, empty and whitespace-only names all count as missing; for example, two spaces
            // give the error.
            if (string.IsNullOrWhiteSpace(NameModellVerzeichnis))
            {
                // Errors are appended with the type display name and the name of this set, so a
                // caller listing results can say which set failed.
                results.Add(new ValidateResult { Typ = Basestructures.Enums.ValidationType.Error, Message = "Modellverzeichnis fehlt", Objekttyp = TypeDisplayName, Objektname = Name });
            }
            // Zero and negative values fail: 0 and -1 give the error, and 0.5 passes.
            if (Aufloesung <= 0)
            {
                results.Add(new ValidateResult { Typ = Basestructures.Enums.ValidationType.Error, Message = "Auflösung muss größer als 0 sein", Objekttyp = TypeDisplayName, Objektname = Name });
            }
        }
    }
}
