/*
 * Loads the calculation results for the edges and nodes along one longitudinal section from each
 * defined result database and serves them by run number. ReadResults reads pipe and
 * special-structure edge values first, then node water levels, into one
 * EvdaniaLaengsschnittResults keyed by the run number of each result database. It then sums the
 * single-edge flow times along the path into cumulative times. GetRohrResults and
 * GetWasserstaendeAll turn the stored results of one edge or node into a map from run number to
 * the value of a chosen column, so they only return what ReadResults has already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;
using ArcGIS.Core;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using FogProModule.Laengsschnitt.Drawing;
using FogProModule.Project;
using Evdania.IO.Logger;
using GipsLaengsschnittDOWrapper = FogProModule.Laengsschnitt.Drawing.GipsLaengsschnittDOWrapper;

namespace FogProModule.Laengsschnitt
{

    internal class EvdaniaLaengsschnittResultsManager
    {
        /// <summary>
        /// Ergebnisse der einzelnen Objekte aus der Datenbank
        /// </summary>
        private EvdaniaLaengsschnittResults Results;

        /// <summary>
        /// Der Längsschnitt, dessen Ergebnisse angezeigt werden sollen
        /// </summary>
        private GipsLaengsschnittDOWrapper Laengsschnitt;

        /// <summary>
        /// Runs the SQL statements built here against one result database at a time; each call gets
        /// the run number (key) and the database value of one GetDefinedResultDBs entry.
        /// </summary>
        private ISqlLaengsschnittResultAccessor SqlResultAccessor;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse EvdaniaLaengsschnittResultsManager
        /// </summary>
        /// <param name="laengsschnitt">Der Längsschnitt, dessen Ergebnisse angezeigt werden sollen</param>
        public EvdaniaLaengsschnittResultsManager(GipsLaengsschnittDOWrapper laengsschnitt, ISqlLaengsschnittResultAccessor sqlResultAccessor)
        {
            Laengsschnitt = laengsschnitt;
            SqlResultAccessor = sqlResultAccessor;
            // The store is created once per manager; ReadResults adds to it rather than replacing
            // it.
            Results = new EvdaniaLaengsschnittResults(Laengsschnitt.Inner);
        }

        /// <summary>
        /// Ermittelt die Ergebnisse aus der Datenbank für alle Objekte dieses Längsschnitts
        /// </summary>
        public async Task ReadResults()
        {
            // Ergebnisse für alle Rohre auslesen
            await QueryRohrResults().ConfigureAwait(false);

            // Ergebnisse für alle Sonderbauwerke auslesen
            await QueryKanteSonderbauwerkResults();

            // Maximalwasserstände und relative Wasserstände ermitteln
            await QueryWasserstaende();

            // Kumulative Fließzeiten errechnen
            foreach (var rdb in Laengsschnitt.GetDefinedResultDBs())
            {
                // Entries with an empty database value were not queried above, so they are skipped
                // here too; the summing needs the edge results stored by the queries, which is why
                // it comes last.
                if (!string.IsNullOrEmpty(rdb.Value))
                {
                    CalculateCumulFliesszeiten(rdb.Key);
                }
            }
        }

        /// <summary>
        /// Gibt alle Werte einer bestimmten Kante aus allen Rechenläufen zurück, zur Verwendung als interner Zwischenspeicher bei dem Gipsexport
        /// </summary>
        public Dictionary<int, double> GetRohrResults(KanteDO kante, EEvdaniaLaengsschnittColumns col)
        {
            // The level columns of an edge show the levels at its upper end.
            if (col.GetErgebnisspalte() is EEvdaniaLaengsschnittColumns.WASSERSTANDOBEN or EEvdaniaLaengsschnittColumns.WASSERSTANDTROCKENOBEN)
                return GetWasserstaendeAll(kante.SchachtObenRef, col);
            // Each result found for the edge adds one entry keyed by its own RechenlaufNr, and Add
            // throws if two found results carry the same number. Example: results of runs 1 and 2
            // with vMax 1.2 and 0.8 give {1: 1.2, 2: 0.8} for a column that maps to vMax.
            var resDict = new Dictionary<int, double>();
            foreach (var e in Results.GetRohrResultsAll(kante))
            {
                resDict.Add(e.RechenlaufNr, e.GetColValue(col.GetErgebnisspalte()));
            }
            return resDict;
        }

        /// <summary>
        /// Gibt alle Wasserstände von allen hier geladenen Rechenläufen für einen bestimmten Knoten zurück, zur Verwendung als interner Zwischenspeicher bei dem Gipsexport
        /// </summary>
        public Dictionary<int, double> GetWasserstaendeAll(KnotenDO knoten, EEvdaniaLaengsschnittColumns col)
        {
            // Same shape as GetRohrResults but for node water levels; a node without any stored
            // result yields an empty dictionary.
            var resDict = new Dictionary<int, double>();
            foreach (var e in Results.GetWasserstaendeAll(knoten))
            {
                resDict.Add(e.RechenlaufNr, e.GetColValue(col.GetErgebnisspalte()));
            }
            return resDict;
        }

        /// <summary>
        /// Reads the maximum water levels of the path's edges from each non-empty result database
        /// and stores them under that database's run number.
        /// </summary>
        private async Task QueryWasserstaende()
        {
            var resultDbs = Laengsschnitt.GetDefinedResultDBs();
            foreach (var resultDB in resultDbs)
            {
                if (!string.IsNullOrEmpty(resultDB.Value))
                {
                    string sqlWasserstandStatement;
                    // When the database holds dry-weather results, the dry-weather values are
                    // left-joined per edge by name; otherwise the last four columns are filled
                    // with 0, so both statements return the same ten columns.
                    if (await SqlResultAccessor.ContainsExtranResult(resultDB.Value))
                        sqlWasserstandStatement = "select id, lau.wasserstandoben, lau.wasserstandunten, lau.relativoben, lau.relativunten, lau.kante, twh.relativoben, twh.relativunten, twh.wasserstandoben, twh.wasserstandunten " +
                                    "from lau_max_el lau left join TROCKENWETTERWERTHALTUNGEN_EXT2 twh on twh.name = lau.kante " +
                                    "where kante in (" + EvdaniaLaengsschnittResultDBReader.CreateSQLInString(Laengsschnitt.Pfad.Kantenliste.ToList()) + ")";
                    else
                        sqlWasserstandStatement = "select id, wasserstandoben, wasserstandunten, relativoben, relativunten, kante, 0, 0, 0, 0 from lau_max_el where kante in (" + EvdaniaLaengsschnittResultDBReader.CreateSQLInString(Laengsschnitt.Pfad.Kantenliste.ToList()) + ")";
                    var resultsPerResDb = await SqlResultAccessor.GetWasserstandResultsAsync(resultDB.Key, resultDB.Value, sqlWasserstandStatement);
                    foreach (var res in resultsPerResDb)
                    {
                        // Wasserstände dem Rechenlauf zuordnen
                        Results.AddWasserstandResultForRechenlauf(resultDB.Key, resultDB.Value, res);
                    }
                }
            }
        }

        /// <summary>
        /// Führt eine SQL-Abfrage durch, die die Werte der Rohr-Objekte ermittelt.
        /// </summary>
        private async Task QueryRohrResults()
        {
            // The last two columns are single-edge flow times, computed as pipe length divided by
            // a velocity. nullif turns a zero velocity into NULL, and COALESCE turns the resulting
            // NULL into 0. Example: length 60 and velocity 1.5 give 40, while velocity 0 gives 0.
            // The inner join keeps only pipes of the path that have a row in lau_max_el.
            string query = "select rohr.id, lau_max_el.geschwindigkeit, lau_max_el.durchfluss, twh.geschwindigkeittrocken, twh.durchflusstrocken, rohr.name, COALESCE(rohr.laenge / nullif(twh.GESCHWINDIGKEITVOLLFUELLUNG, 0), 0), COALESCE(rohr.laenge / nullif(twh.GESCHWINDIGKEITTROCKEN, 0), 0) " +
                    "from rohr inner join lau_max_el on rohr.name = lau_max_el.kante " +
                    "left join (select rohr.NAME, SCHACHTOBEN, SCHACHTUNTEN, GEOMETRIE1*1000 PROFILHOEHE_MM, DURCHFLUSSVOLLFUELLUNG, GESCHWINDIGKEITVOLLFUELLUNG, DURCHFLUSSTROCKEN, GESCHWINDIGKEITTROCKEN, (SELECT WASSERSTANDTROCKEN-SOHLHOEHE FROM SCHACHT WHERE NAME = ROHR.SCHACHTOBEN) RELATIVOBEN, (SELECT WASSERSTANDTROCKEN-SOHLHOEHE FROM SCHACHT WHERE NAME = ROHR.SCHACHTUNTEN) RELATIVUNTEN, (SELECT GELAENDEHOEHE - WASSERSTANDTROCKEN FROM SCHACHT WHERE NAME = ROHR.SCHACHTOBEN) WASSERUNTERGOKOBEN, (SELECT GELAENDEHOEHE - WASSERSTANDTROCKEN FROM SCHACHT WHERE NAME = ROHR.SCHACHTUNTEN) WASSERUNTERGOKUNTEN, (SELECT WASSERSTANDTROCKEN FROM SCHACHT WHERE NAME = ROHR.SCHACHTOBEN) WASSERSTANDOBEN, (SELECT WASSERSTANDTROCKEN FROM SCHACHT WHERE NAME = ROHR.SCHACHTUNTEN) WASSERSTANDUNTEN from ROHR)  twh on rohr.name = twh.name " +
                    "where rohr.name in  (" + EvdaniaLaengsschnittResultDBReader.CreateSQLInString(Laengsschnitt.Pfad.Kantenliste.ToList()) + ")";

            // The same statement goes to every non-empty result database.
            var resultDbs = Laengsschnitt.GetDefinedResultDBs();
            foreach (var resultDB in resultDbs)
            {
                if (!string.IsNullOrEmpty(resultDB.Value))
                {
                    var resultsPerResDb = await SqlResultAccessor.GetRohrResultsAsync(resultDB.Key, resultDB.Value, query);
                    foreach (var res in resultsPerResDb)
                    {
                        // Ergebnisse dem Rechenlauf zuordnen
                        Results.AddKanteResultForRechenlauf(resultDB.Key, resultDB.Value, res);
                    }
                }

            }
        }

        /// <summary>
        /// Führt eine SQL-Abfrage durch, die die Werte der Sonderbauwerks-Kanten ermittelt.
        /// </summary>
        private async Task QueryKanteSonderbauwerkResults()
        {
            // Unlike the pipe query, this statement has no condition on the path's edge list, so
            // it returns every edge flagged as a special structure. Lookups by name later only
            // reach those on the path.
            string query = "select id, geschwindigkeit, durchfluss, kante from lau_max_el where IstSonderbauwerk = 1";

            var resultDbs = Laengsschnitt.GetDefinedResultDBs();
            foreach (var resultDB in resultDbs)
            {
                if (!string.IsNullOrEmpty(resultDB.Value))
                {
                    var resultsPerResDb = await SqlResultAccessor.GetSonderbauwerkResultsAsync(resultDB.Key, resultDB.Value, query);
                    foreach (var res in resultsPerResDb)
                    {
                        // Ergebnisse dem Rechenlauf zuordnen
                        Results.AddKanteResultForRechenlauf(resultDB.Key, resultDB.Value, res);
                    }
                }
            }
        }
        /// <summary>
        /// Walks the path's edge list in order and writes running totals of the single-edge flow
        /// times into each edge result of one run. Edges without a result are skipped and do not
        /// reset the sums. Example: edges A, B, C with tTrockenEinzel 10, missing, 5 give
        /// A.tTrocken 10 and C.tTrocken 15.
        /// </summary>
        private void CalculateCumulFliesszeiten(int rlNum)
        {
            double tTrockenCumSum = 0;
            double tVollCumSum = 0;
            // The run must have at least one stored edge result; the dictionary indexer throws
            // KeyNotFoundException otherwise.
            var results = Results.KantenResults[rlNum];

            foreach (var kantenName in Laengsschnitt.Pfad.Kantenliste)
            {
                var kanteResult = results.Find(result => result.Name == kantenName);
                if (kanteResult != null)
                {
                    tTrockenCumSum += kanteResult.tTrockenEinzel;
                    tVollCumSum += kanteResult.tVollEinzel;
                    kanteResult.tTrocken = tTrockenCumSum;
                    kanteResult.tVoll = tVollCumSum;
                }
            }
        }

    }
}
