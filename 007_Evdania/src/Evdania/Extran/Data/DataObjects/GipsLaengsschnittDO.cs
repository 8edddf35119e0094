using System.Collections.Generic;
using System.Linq;
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// A longitudinal section: a path through the network; its parts are stored in the table
    /// GipsLaengsschnittTeil (Nummer, Knoten, Kante).
    /// </summary>
    [DBModel("GipsLaengsschnitt")]
    public class GipsLaengsschnittDO : ParameterDO
    {
        private int? _hintergrundLaengsschnittId;
        private double? _hintergrundLSOffsetLinks;
        private double? _hintergrundLSOffsetRechts;
        private bool _hgLSDrawVollLaenge;
        private bool _useMaximum;
        private GipsLaengsschnittPfad _pfad = new GipsLaengsschnittPfad();

        public GipsLaengsschnittPfad Pfad
        {
            get => _pfad;
            set => Set(ref _pfad, value ?? new GipsLaengsschnittPfad());
        }

        /// <summary>The nodes of the path, in order, as far as they exist in the system.</summary>
        public List<KnotenDO> KnotenRefs => Pfad.Knotenliste.Select(n => EvdaniaSystem?.GetByName<KnotenDO>(n)).Where(k => k != null).ToList();

        /// <summary>The edges of the path, in order, as far as they exist in the system.</summary>
        public List<KanteDO> KantenRefs => Pfad.Kantenliste.Select(n => EvdaniaSystem?.GetByName<KanteDO>(n)).Where(k => k != null).ToList();

        /// <summary>Id of a section drawn behind this one, if any.</summary>
        [DBModel("int?")]
        public int? HintergrundLaengsschnittId { get => _hintergrundLaengsschnittId; set => Set(ref _hintergrundLaengsschnittId, value); }

        /// <summary>Shift of the background section at its left end.</summary>
        [DBModel("double?")]
        public double? HintergrundLSOffsetLinks { get => _hintergrundLSOffsetLinks; set => Set(ref _hintergrundLSOffsetLinks, value); }

        /// <summary>Shift of the background section at its right end.</summary>
        [DBModel("double?")]
        public double? HintergrundLSOffsetRechts { get => _hintergrundLSOffsetRechts; set => Set(ref _hintergrundLSOffsetRechts, value); }

        /// <summary>Draws the background section over its whole length rather than fitted to this one.</summary>
        [DBModel("bool")]
        public bool HgLSDrawVollLaenge { get => _hgLSDrawVollLaenge; set => Set(ref _hgLSDrawVollLaenge, value); }

        /// <summary>Shows the maximum water levels of the runs rather than one time step.</summary>
        [DBModel("bool")]
        public bool UseMaximum { get => _useMaximum; set => Set(ref _useMaximum, value); }

        /// <summary>The simulation runs shown, by their number.</summary>
        public Dictionary<short, GipsLaengsschnittRechenlauf> Rechenlaeufe { get; set; } = new Dictionary<short, GipsLaengsschnittRechenlauf>();
    }

    /// <summary>A simulation run shown in a longitudinal section.</summary>
    public class GipsLaengsschnittRechenlauf
    {
        /// <summary>The result database of the run.</summary>
        public string Ergebnisdatenbank { get; set; }

        /// <summary>Whether the run's values appear in the text band.</summary>
        public bool Schriftband { get; set; }
    }

    /// <summary>One part of a longitudinal section path as stored in the database.</summary>
    [DBModel("GipsLaengsschnittTeil")]
    public class GipsLaengsschnittTeilDO
    {
        [DBModel("int")]
        public int Id { get; set; }
        [DBModel("int")]
        public int Nummer { get; set; }
        [DBModel("string")]
        public string Knoten { get; set; }
        [DBModel("string")]
        public string Kante { get; set; }
    }

    /// <summary>
    /// A path through the network: Knotenliste has one entry more than Kantenliste, and edge i
    /// joins node i and node i + 1.
    /// </summary>
    public class GipsLaengsschnittPfad
    {
        public List<string> Knotenliste { get; } = new List<string>();

        public List<string> Kantenliste { get; } = new List<string>();

        public bool Empty => Kantenliste.Count == 0;

        public int CountLinks => Kantenliste.Count;

        public string FirstNode => Knotenliste.FirstOrDefault();

        public string LastNode => Knotenliste.LastOrDefault();

        /// <summary>Starts the path with one edge from knoten to endKnoten.</summary>
        public void AddFirstLink(string knoten, string kante, string endKnoten)
        {
            Knotenliste.Clear();
            Kantenliste.Clear();
            Knotenliste.Add(knoten);
            Knotenliste.Add(endKnoten);
            Kantenliste.Add(kante);
        }

        /// <summary>
        /// Adds an edge: at the start (vorne) from knoten to the current first node, else at the
        /// end from the current last node to knoten.
        /// </summary>
        public void AddLink(bool vorne, string knoten, string kante)
        {
            if (vorne)
            {
                Knotenliste.Insert(0, knoten);
                Kantenliste.Insert(0, kante);
            }
            else
            {
                Knotenliste.Add(knoten);
                Kantenliste.Add(kante);
            }
        }

        /// <summary>
        /// Link i: the node at its start, the edge and the relation ("+" along the path). False if
        /// there is no link i.
        /// </summary>
        public bool GetLink(int index, ref string knoten, ref string kante, ref string relation)
        {
            if (index < 0 || index >= Kantenliste.Count)
            {
                return false;
            }
            knoten = Knotenliste[index];
            kante = Kantenliste[index];
            relation = "+";
            return true;
        }
    }

    /// <summary>One row of a value table (table Tabelleninhalte): the table's Id, its position and the pair.</summary>
    [DBModel("Tabelleninhalte")]
    public class TabelleninhaltDO
    {
        [DBModel("int")]
        public int Id { get; set; }

        [DBModel("int")]
        public int Reihenfolge { get; set; }

        [DBModel("double")]
        public double KeyWert { get; set; }

        [DBModel("double")]
        public double Wert { get; set; }

        [DBModel("string")]
        public string Kommentar { get; set; }
    }

    /// <summary>The drawing settings of longitudinal sections.</summary>
    [DBModel("EvdaniaLaengsschnittKonfiguration")]
    public class EvdaniaLaengsschnittKonfigurationDO : ParameterDO
    {
        private string _schriftart = "Arial";
        private string _schriftbandEintraege;
        private bool _schraffSchriftband;
        private double _schraffSchriftbandAlphaPcnt;
        private int? _schraffFarbeSchriftRGB;
        private double _laengeTextVersteckt;
        private bool _useRohrSimLaenge;
        private double _texthoehe = 2.5;
        private double _hoehenfaktor = 1.0;

        [DBModel("string")]
        public string Schriftart { get => _schriftart; set => Set(ref _schriftart, value); }

        /// <summary>The columns of the text band below the section, separated by semicolons.</summary>
        [DBModel("string")]
        public string SchriftbandEintraege { get => _schriftbandEintraege; set => Set(ref _schriftbandEintraege, value); }

        /// <summary>Hatches the rows of the text band.</summary>
        [DBModel("bool")]
        public bool SchraffSchriftband { get => _schraffSchriftband; set => Set(ref _schraffSchriftband, value); }

        /// <summary>Opacity of the text band hatching taken away, in percent.</summary>
        [DBModel("double")]
        public double SchraffSchriftbandAlphaPcnt { get => _schraffSchriftbandAlphaPcnt; set => Set(ref _schraffSchriftbandAlphaPcnt, value); }

        /// <summary>Colour of the text band hatching (ARGB); none uses the default.</summary>
        [DBModel("int?")]
        public int? SchraffFarbeSchriftRGB { get => _schraffFarbeSchriftRGB; set => Set(ref _schraffFarbeSchriftRGB, value); }

        /// <summary>Elements shorter than this have their texts hidden.</summary>
        [DBModel("double")]
        public double LaengeTextVersteckt { get => _laengeTextVersteckt; set => Set(ref _laengeTextVersteckt, value); }

        /// <summary>Uses the simulation length of a pipe instead of its geometric length.</summary>
        [DBModel("bool")]
        public bool UseRohrSimLaenge { get => _useRohrSimLaenge; set => Set(ref _useRohrSimLaenge, value); }

        [DBModel("double")]
        public double Texthoehe { get => _texthoehe; set => Set(ref _texthoehe, value); }

        /// <summary>Vertical exaggeration of the section.</summary>
        [DBModel("double")]
        public double Hoehenfaktor { get => _hoehenfaktor; set => Set(ref _hoehenfaktor, value); }
    }
}
