using System;
using System.Collections.Generic;
using System.Linq;
using Evdania.Basestructures;
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>Base of the parameter sets and catalogue entries (no geometry).</summary>
    public abstract class ParameterDO : EvdaniaObjektDO
    {
    }

    /// <summary>A runoff parameter set of the hydrological model.</summary>
    [DBModel("AbflussParameter")]
    public class AbflussParameterDO : ParameterDO
    {
        private ETypFlaechenArt _typ;

        [DBModel("ETypFlaechenArt")]
        public ETypFlaechenArt Typ
        {
            get => _typ;
            set => Set(ref _typ, value);
        }
    }

    /// <summary>A 2D soil class: Manning-Strickler value, optionally depending on the water depth.</summary>
    [DBModel("Bodenklasse2D")]
    public class Bodenklasse2DDO : ParameterDO, ITabelle
    {
        private double _manningStricklerBeiwert;
        private bool _istTiefenabhaengig;
        private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> _tabelle = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();

        [DBModel("double")]
        public double ManningStricklerBeiwert
        {
            get => _manningStricklerBeiwert;
            set => Set(ref _manningStricklerBeiwert, value);
        }

        [DBModel("bool")]
        public bool IstTiefenabhaengig
        {
            get => _istTiefenabhaengig;
            set => Set(ref _istTiefenabhaengig, value);
        }

        /// <summary>Water depth (m) to Manning-Strickler value.</summary>
        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> Tabelle
        {
            get => _tabelle;
            set => Set(ref _tabelle, value);
        }
    }

    [DBModel("Bodenklasse")]
    public class BodenklasseDO : ParameterDO
    {
    }

    /// <summary>A segment class: boundary type and value or time series of the 2D model.</summary>
    [DBModel("Segmentklasse")]
    public class SegmentklasseDO : ParameterDO
    {
        private ESegmentklasse _typ;
        private double _wert;
        private List<EvdaniaKeyValuePair<TimeSpan, double>> _zeitreihe = new List<EvdaniaKeyValuePair<TimeSpan, double>>();

        [DBModel("ESegmentklasse")]
        public ESegmentklasse Typ
        {
            get => _typ;
            set => Set(ref _typ, value);
        }

        [DBModel("double")]
        public double Wert
        {
            get => _wert;
            set => Set(ref _wert, value);
        }

        public List<EvdaniaKeyValuePair<TimeSpan, double>> Zeitreihe
        {
            get => _zeitreihe;
            set => Set(ref _zeitreihe, value);
        }
    }

    /// <summary>A daily pattern (hour to factor) of dry-weather flow.</summary>
    [DBModel("Zeitmuster")]
    public class ZeitmusterDO : ParameterDO
    {
        private double[] _werte = Enumerable.Repeat(1.0, 24).ToArray();

        /// <summary>The factor of each of the 24 hours.</summary>
        public double[] Werte
        {
            get => _werte;
            set => Set(ref _werte, value);
        }

        /// <summary>The pattern as a table (hour, factor).</summary>
        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> ErzeugeTabelle()
        {
            FullyObservableCollection<EvdaniaKeyValuePair<double, double>> table = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
            for (int hour = 0; hour < Werte.Length; hour++)
            {
                table.Add(new EvdaniaKeyValuePair<double, double>(hour, Werte[hour]));
            }
            return table;
        }

        /// <summary>Takes the pattern from a table (hour, factor); hours outside 0..23 are ignored.</summary>
        public void GetTable(FullyObservableCollection<EvdaniaKeyValuePair<double, double>> table)
        {
            double[] werte = Enumerable.Repeat(1.0, 24).ToArray();
            foreach (EvdaniaKeyValuePair<double, double> row in table)
            {
                int hour = (int)Math.Round(row.Key);
                if (hour >= 0 && hour < werte.Length)
                {
                    werte[hour] = row.Value;
                }
            }
            Werte = werte;
        }
    }

    /// <summary>A time series; stored as a BLOB (Daten) and used as a list (Datenreihe).</summary>
    [DBModel("Zeitreihe")]
    public class ZeitreiheDO : ParameterDO
    {
        private byte[] _daten;
        private List<EvdaniaKeyValuePair<DateTime, double>> _datenreihe = new List<EvdaniaKeyValuePair<DateTime, double>>();

        [DBModel("byte[]")]
        public byte[] Daten
        {
            get => _daten;
            set => Set(ref _daten, value);
        }

        public List<EvdaniaKeyValuePair<DateTime, double>> Datenreihe
        {
            get => _datenreihe;
            set => Set(ref _datenreihe, value);
        }

        /// <summary>Writes Datenreihe into Daten without reporting a change.</summary>
        public void UpdateDatenNoChangeNotification()
        {
            _daten = ConvertDataSeriesToByteArray(_datenreihe);
        }

        /// <summary>Per value: the time (ticks, 8 bytes) and the value (8 bytes).</summary>
        public static byte[] ConvertDataSeriesToByteArray(List<EvdaniaKeyValuePair<DateTime, double>> series)
        {
            byte[] result = new byte[(series?.Count ?? 0) * 16];
            for (int i = 0; i < (series?.Count ?? 0); i++)
            {
                BitConverter.GetBytes(series[i].Key.Ticks).CopyTo(result, i * 16);
                BitConverter.GetBytes(series[i].Value).CopyTo(result, i * 16 + 8);
            }
            return result;
        }

        public static List<EvdaniaKeyValuePair<DateTime, double>> ConvertByteArrayToDataSeries(byte[] data)
        {
            List<EvdaniaKeyValuePair<DateTime, double>> result = new List<EvdaniaKeyValuePair<DateTime, double>>();
            if (data == null)
            {
                return result;
            }
            for (int offset = 0; offset + 16 <= data.Length; offset += 16)
            {
                result.Add(new EvdaniaKeyValuePair<DateTime, double>(
                    new DateTime(BitConverter.ToInt64(data, offset)), BitConverter.ToDouble(data, offset + 8)));
            }
            return result;
        }
    }

    /// <summary>A project variable (name, value), table EVDANIA$VARIABLEN.</summary>
    [DBModel("EVDANIA$VARIABLEN")]
    public class VariablenDO : BusinessEntity
    {
        private string _inhalt;

        [DBModel("string")]
        public string Inhalt
        {
            get => _inhalt;
            set => Set(ref _inhalt, value);
        }

        public static string GetVariable(ExtranSystem system, string name) => system.GetVariable(name);

        public static void SetVariable(ExtranSystem system, string name, string value) => system.SetVariable(name, value);
    }

    [DBModel("Kostra")] public class KostraDO : ParameterDO { }
    [DBModel("Messdaten")] public class MessdatenDO : ParameterDO { }
    [DBModel("Regel")] public class RegelDO : ParameterDO { }
    [DBModel("Risikoklasse")] public class RisikoklasseDO : ParameterDO { }
    [DBModel("Stoffgroesse")] public class StoffgroesseDO : ParameterDO { }
    [DBModel("Strasse")] public class StrasseDO : ParameterDO { }
    [DBModel("Verdunstung")] public class VerdunstungDO : ParameterDO { }
    [DBModel("Regenreihe")] public class RegenreiheDO : ParameterDO { }
    [DBModel("HystemParametersatz")] public class HystemParametersatzDO : ParameterDO { }
    [DBModel("HysParParametersatz")] public class HysParParametersatzDO : ParameterDO { }
    [DBModel("ExtranParametersatz")] public class ExtranParametersatzDO : ParameterDO { }
    [DBModel("Extran2DParametersatz")] public class Extran2DParametersatzDO : ParameterDO { }
    /// <summary>A named group of model objects (members via GruppenzuordnungDO).</summary>
    [DBModel("Gruppe")]
    public class GruppeDO : ParameterDO
    {
        /// <summary>The model objects assigned to this group.</summary>
        public List<ModellObjektDO> GetElementListe()
        {
            return ListRefs.OfType<GruppenzuordnungDO>()
                .Where(z => ReferenceEquals(z.GruppeRef, this) && z.ElementRef != null)
                .Select(z => z.ElementRef)
                .Distinct()
                .ToList();
        }
    }
    [DBModel("Metagruppe")] public class MetagruppeDO : ParameterDO { }
    [DBModel("MetagruppeVariante")] public class MetagruppeVarianteDO : ParameterDO { }

    /// <summary>A settlement type (sub-catchment parameters).</summary>
    [DBModel("Teileinzugsgebiet")]
    public class TeileinzugsgebietDO : ParameterDO
    {
    }

    /// <summary>A special (closed) cross-section profile given by a table of height to width.</summary>
    [DBModel("Sonderprofil")]
    public class SonderprofilDO : ParameterDO, ITabelle
    {
        private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> _tabelle = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
        private double _hoehe;
        private double _breite;

        public FullyObservableCollection<EvdaniaKeyValuePair<double, double>> Tabelle
        {
            get => _tabelle;
            set => Set(ref _tabelle, value);
        }

        /// <summary>Total height (HE6 value), the largest height of the table.</summary>
        [DBModel("double")]
        public double Hoehe
        {
            get => _hoehe;
            set => Set(ref _hoehe, value);
        }

        /// <summary>Greatest width (HE6 value), the largest width of the table.</summary>
        [DBModel("double")]
        public double Breite
        {
            get => _breite;
            set => Set(ref _breite, value);
        }

        /// <summary>Sets the HE6 values (height, width) from the table before it is written.</summary>
        public void UpdateAlteHe6WerteBeforeExport()
        {
            if (Tabelle == null || Tabelle.Count == 0)
            {
                return;
            }
            Hoehe = Tabelle.Max(r => r.Key);
            Breite = Tabelle.Max(r => r.Value);
        }

        /// <summary>
        /// A profile of HE6 comes with height and width but no table: it gets a rectangle of that size.
        /// </summary>
        public void UpdateAltesHE6ProfilAfterImport()
        {
            if ((Tabelle == null || Tabelle.Count == 0) && Hoehe > 0 && Breite > 0)
            {
                Tabelle = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>
                {
                    new EvdaniaKeyValuePair<double, double>(0, Breite),
                    new EvdaniaKeyValuePair<double, double>(Hoehe, Breite)
                };
            }
        }
    }

    [DBModel("OffenesSonderprofil")]
    public class OffenesSonderprofilDO : SonderprofilDO
    {
    }

    /// <summary>A rain radar data set (directory of rasters) and the part of it used.</summary>
    [DBModel("Regenraster")]
    public class RegenrasterDO : ParameterDO
    {
        private string _absoluterVerzeichnisPfad;
        private int _minReiheExt;
        private int _maxReiheExt;
        private int _minSpalteExt;
        private int _maxSpalteExt;
        private double _x_Verschiebung;
        private double _y_Verschiebung;

        /// <summary>The rasters of the data set.</summary>
        public RegenrasterRepository GetRepo() => new RegenrasterRepository(AbsoluterVerzeichnisPfad);

        [DBModel("string")] public string AbsoluterVerzeichnisPfad { get => _absoluterVerzeichnisPfad; set => Set(ref _absoluterVerzeichnisPfad, value); }
        [DBModel("int")] public int MinReiheExt { get => _minReiheExt; set => Set(ref _minReiheExt, value); }
        [DBModel("int")] public int MaxReiheExt { get => _maxReiheExt; set => Set(ref _maxReiheExt, value); }
        [DBModel("int")] public int MinSpalteExt { get => _minSpalteExt; set => Set(ref _minSpalteExt, value); }
        [DBModel("int")] public int MaxSpalteExt { get => _maxSpalteExt; set => Set(ref _maxSpalteExt, value); }
        [DBModel("double")] public double X_Verschiebung { get => _x_Verschiebung; set => Set(ref _x_Verschiebung, value); }
        [DBModel("double")] public double Y_Verschiebung { get => _y_Verschiebung; set => Set(ref _y_Verschiebung, value); }
    }

    /// <summary>A digital terrain model raster file.</summary>
    [DBModel("GelaendemodellRaster")]
    public class GelaendemodellRasterDO : ParameterDO
    {
        private string _path;

        /// <summary>Path of the raster file, relative to the model database or absolute.</summary>
        [DBModel("string")]
        public string Path
        {
            get => _path;
            set => Set(ref _path, value);
        }

        /// <summary>The absolute path: a relative Path is taken relative to the model database folder.</summary>
        public string AbsPath
        {
            get
            {
                if (string.IsNullOrEmpty(Path) || System.IO.Path.IsPathRooted(Path))
                {
                    return Path;
                }
                string database = (EvdaniaSystem as ExtranSystem)?.ModelDatabaseName;
                string folder = string.IsNullOrEmpty(database) ? null : System.IO.Path.GetDirectoryName(database);
                return folder == null ? System.IO.Path.GetFullPath(Path) : System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, Path));
            }
        }
    }

    /// <summary>A zone of the 2D mesh with its own resolution.</summary>
    [DBModel("Detailgebiet")]
    public class DetailgebietDO : FlaechenObjektDO
    {
        private double _abstandStuetzpunkte;
        private double _generalisierungslaenge;
        private double _gewuenschteZellgroesse;

        [DBModel("double")] public double AbstandStuetzpunkte { get => _abstandStuetzpunkte; set => Set(ref _abstandStuetzpunkte, value); }
        [DBModel("double")] public double Generalisierungslaenge { get => _generalisierungslaenge; set => Set(ref _generalisierungslaenge, value); }
        [DBModel("double")] public double GewuenschteZellgroesse { get => _gewuenschteZellgroesse; set => Set(ref _gewuenschteZellgroesse, value); }
    }
}
