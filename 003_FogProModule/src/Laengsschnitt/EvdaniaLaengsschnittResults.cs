using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt
{
    /// <summary>
    /// Result store per calculation run; a run number only appears as a key once at least one
    /// result for it has been added.
    /// </summary>
    internal class EvdaniaLaengsschnittResults
    {
        /// <summary>
        /// Beinhaltet zu jedem Rechenlauf die Ergebnisse der Kanten.
        /// Der Schlüssel ist die Nummer des Rechenlaufs, der Value ist die Liste der Kantenergebnisse zu dem Rechenlauf
        /// </summary>
        public Dictionary<int, List<EvdaniaLaengsschnittKanteResult>> KantenResults;

        /// <summary>
        /// Beinhaltet zu jedem Rechenlauf die Wasserstandsergebnisse der Knoten.
        /// Der Schlüssel ist die Nummer des Rechenlaufs, der Value ist die Liste der Knotenergebnisse zu dem Rechenlauf
        /// </summary>
        public Dictionary<int, List<EvdaniaLaengsschnittKnotenResult>> KnotenResults;

        private readonly GipsLaengsschnittDO _laengsschnitt;

        public EvdaniaLaengsschnittResults(GipsLaengsschnittDO laengsschnitt)
        {
            KantenResults = new Dictionary<int, List<EvdaniaLaengsschnittKanteResult>>();
            KnotenResults = new Dictionary<int, List<EvdaniaLaengsschnittKnotenResult>>();
            _laengsschnitt = laengsschnitt;
        }

        /// <summary>
        /// Fügt ein Wasserstandsergebnis zu einem bestimmten Rechenlauf hinzu
        /// </summary>
        /// <param name="rlNum">Die Nummer des Rechenlaufs</param>
        /// <param name="resultDb">Bezug zu der Datenbank, in der das Ergebnis berechnet wurde (kann mehr als einen Rechenlauf beinhalten)</param>
        /// <param name="knotenResult">Das Wasserstandsergebnis</param>
        public void AddWasserstandResultForRechenlauf(int rlNum, string resultDb, EvdaniaLaengsschnittKnotenResult knotenResult)
        {
            // Creates the list for a run on its first result, so an empty run never gets a key.
            if (KnotenResults.ContainsKey(rlNum))
            {
                KnotenResults[rlNum].Add(knotenResult);
            }
            else
            {
                var resultsList = new List<EvdaniaLaengsschnittKnotenResult>
                {
                    knotenResult
                };
                KnotenResults.Add(rlNum, resultsList);
            }
        }

        /// <summary>
        /// Fügt ein Kantenergebnis zu einem bestimmten Rechenlauf hinzu
        /// </summary>
        /// <param name="rlNum">Die Nummer des Rechenlaufs</param>
        /// <param name="resultDb">Bezug zu der Datenbank, in der das Ergebnis berechnet wurde (kann mehr als einen Rechenlauf beinhalten)</param>
        /// <param name="kanteResult">Das Kantenergebnis</param>
        public void AddKanteResultForRechenlauf(int rlNum, string resultDb, EvdaniaLaengsschnittKanteResult kanteResult)
        {
            // The first result of a run creates an EvdaniaLaengsschnittKantenResults, so lists in
            // this dictionary can be used with HasKante.
            if (KantenResults.ContainsKey(rlNum))
            {
                KantenResults[rlNum].Add(kanteResult);
            }
            else
            {
                var resultsList = new EvdaniaLaengsschnittKantenResults
                {
                    kanteResult
                };
                // resultDb is not stored; only the run number separates results, so two databases
                // that share a run number end up in one list.
                KantenResults.Add(rlNum, resultsList);
            }
        }

        /// <summary>
        /// Gibt alle hier enthaltenen Ergebnisse der übergebenen Kante zurück.
        /// Behandelt die "dynamische" Anzahl von Rechenläufen, die zu diesem Zeitpunkt geladen sind
        /// </summary>
        /// <param name="kante">Die Kante, zu der wir die Rechenläufe holen wollen</param>
        public List<EvdaniaLaengsschnittKanteResult> GetRohrResultsAll(KanteDO kante)
        {
            var resList = new List<EvdaniaLaengsschnittKanteResult>();

            foreach (var rlResults in KantenResults)
            {
                // Takes the first match per run; any later entry with the same name in that run is
                // ignored.
                var res = rlResults.Value.Find(result => result.Name == kante.Name);
                if (res != null)
                    resList.Add(res);
            }

            return resList;
        }

        /// <summary>
        /// Gibt alle hier enthaltenen Ergebnisse des übergebenen Knotens zurück.
        /// Behandelt die "dynamische" Anzahl von Rechenläufen, die zu diesem Zeitpunkt geladen sind
        /// </summary>
        /// <param name="knoten">Der Knoten, zu dem wir die Rechenläufe holen wollen</param>
        public List<EvdaniaLaengsschnittKnotenResult> GetWasserstaendeAll(KnotenDO knoten)
        {
            // Returns at most one entry per run; runs without this node are left out, not filled
            // with a default.
            var resList = new List<EvdaniaLaengsschnittKnotenResult>();

            foreach (var rlResults in KnotenResults)
            {
                var res = rlResults.Value.Find(result => result.Name == knoten.Name);
                if (res != null)
                    resList.Add(res);
            }

            return resList;
        }
    }

    /// <summary>
    /// Edge result list that can be checked by edge name.
    /// </summary>
    public class EvdaniaLaengsschnittKantenResults : List<EvdaniaLaengsschnittKanteResult>
    {
        public bool HasKante(string kantenName)
        {
            if (this.Any(kante => kante.Name == kantenName))
                return true;
            return false;
        }
    }

    /// <summary>
    /// One edge result for one run. The times come from the pipe query, and the cumulative times
    /// are set afterwards along the path.
    /// </summary>
    public class EvdaniaLaengsschnittKanteResult
    {
        public int Id;                 // Id des jeweiligen Objekts in der Ergebnisdatei
        public string Name;            // Name des jeweiligen Objekts (Rohr)
        public int RechenlaufNr;       // Laufende Nummer des Rechenlaufs, fortlaufend von 1 - n
        public double vMax;            // Maximalgeschwindigkeit
        public double qMax;            // Maximaldurchfluss
        public double vTrocken;        // geringste Geschwindigkeit beim untersuchten Wasserzustand
        public double qTrocken;        // geringster Durchfluss beim untersuchten Wasserzustand
        public double tVollEinzel;     // kürzeste Fließzeit bei Maximaldurchfluss der einzelnen Kante
        public double tTrockenEinzel;  // kürzeste Fließzeit bei geringstem Durchfluss der einzelnen Kante
        public double tVoll;           // kumulative Fließzeit bis zur jeweiligen Kante bei Maximaldurchfluss
        public double tTrocken;        // kumulative Fließzeit bis zur jeweiligen Kante bei geringstem Durchfluss

        /// <summary>
        /// Maps a column to its field; any column not listed throws InvalidOperationException.
        /// </summary>
        public double GetColValue(EEvdaniaLaengsschnittColumns col)
        {
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.Geschwindigkeit:
                    return vMax;
                case EEvdaniaLaengsschnittColumns.Durchfluss:
                    return qMax;
                // Callers rely on this exact mapping of columns to fields; changing a pairing
                // changes which value is exported under that column.
                case EEvdaniaLaengsschnittColumns.DURCHFLUSSTROCKEN:
                    return qTrocken;
                case EEvdaniaLaengsschnittColumns.GESCHWINDIGKEITTROCKEN:
                    return vTrocken;
                case EEvdaniaLaengsschnittColumns.GESCHWINDIGKEITVOLLFUELLUNG:
                    return tVollEinzel;
                case EEvdaniaLaengsschnittColumns.DURCHFLUSSVOLLFUELLUNG:
                    return tTrockenEinzel;
                case EEvdaniaLaengsschnittColumns.FLIESSZEITMAXQVOLL:
                    return tVoll;
                case EEvdaniaLaengsschnittColumns.FLIESSZEITMAXQTROCKEN:
                    return tTrocken;
                default:
                    throw new System.InvalidOperationException();
            }
        }

    }

    /// <summary>
    /// Water level result of one node for one run.
    /// </summary>
    public class EvdaniaLaengsschnittKnotenResult
    {
        public int RechenlaufNr;
        public string Name;
        public double WasserstandAbsolut;
        public double WasserstandRelativ;
        public double WasserstandTrockenAbsolut;
        public double WasserstandTrockenRelativ;

        /// <summary>
        /// Only the upper water level columns are mapped here; any other column throws
        /// InvalidOperationException.
        /// </summary>
        public double GetColValue(EEvdaniaLaengsschnittColumns col)
        {
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.WASSERSTANDOBEN:
                    return WasserstandAbsolut;
                case EEvdaniaLaengsschnittColumns.RELATIVOBEN:
                    return WasserstandRelativ;
                case EEvdaniaLaengsschnittColumns.WASSERSTANDTROCKENOBEN:
                    return WasserstandTrockenAbsolut;
                case EEvdaniaLaengsschnittColumns.RELATIVTROCKENOBEN:
                    return WasserstandTrockenRelativ;
                default:
                    throw new System.InvalidOperationException();
            }
        }
    }
}
