using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>The settings of one run of the 2D model generator.</summary>
    [DBModel("Modellgeneratorparametersatz")]
    public class ModellgeneratorparametersatzDO : ParameterDO
    {
        [DBModel("string")] public string NameModellVerzeichnis { get; set; }
        [DBModel("string")] public string HoehendatenVerzeichnis { get; set; }
        [DBModel("string")] public string StandardBodenklasse2D { get; set; }
        [DBModel("bool")] public bool Abflussbildung_2D { get; set; }
        [DBModel("bool")] public bool Bruchkanten { get; set; }
        [DBModel("bool")] public bool Detailgebiete { get; set; }
        [DBModel("bool")] public bool Gebaeude { get; set; }
        [DBModel("bool")] public bool GebaeudeAlsErhoehung { get; set; }
        [DBModel("bool")] public bool Kontrollquerschnitte { get; set; }
        [DBModel("bool")] public bool Massnahmen { get; set; }
        [DBModel("bool")] public bool Randbedingungen { get; set; }
        [DBModel("bool")] public bool Strasseneinlaeufe { get; set; }
        [DBModel("double")] public double AbstandStuetzpunkte { get; set; }
        [DBModel("double")] public double AnomalieToleranzHoehenpunkte { get; set; }
        [DBModel("double")] public double Aufloesung { get; set; }
        [DBModel("double")] public double FangDistanzKnotenKante { get; set; }
        [DBModel("double")] public double FangDistanzKnotenKnoten { get; set; }
        [DBModel("double")] public double Generalisierungslaenge { get; set; }
        [DBModel("double")] public double GeneralisierungslaengeBk { get; set; }
        [DBModel("double")] public double GewuenschteZellgroesse { get; set; }
        [DBModel("double")] public double Glaettungslaenge { get; set; }
        [DBModel("double")] public double GlaettungsmassSenken { get; set; }
        [DBModel("double")] public double Glaettungsweite { get; set; }
        [DBModel("double")] public double UngenauigkeitBordsteinkanten { get; set; }

        public override void Validate(System.Collections.Generic.List<ValidateResult> results)
        {
            base.Validate(results);
            if (string.IsNullOrWhiteSpace(NameModellVerzeichnis))
            {
                results.Add(new ValidateResult { Typ = Basestructures.Enums.ValidationType.Error, Message = "Modellverzeichnis fehlt", Objekttyp = TypeDisplayName, Objektname = Name });
            }
            if (Aufloesung <= 0)
            {
                results.Add(new ValidateResult { Typ = Basestructures.Enums.ValidationType.Error, Message = "Auflösung muss größer als 0 sein", Objekttyp = TypeDisplayName, Objektname = Name });
            }
        }
    }
}
