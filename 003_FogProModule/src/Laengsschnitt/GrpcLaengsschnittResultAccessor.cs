/*
 * Reads EXTRAN results for a Laengsschnitt through the shared ResultManager gRPC client. Each
 * query goes to GetTabularData for the given result database, and each returned row is mapped by
 * column position into Kanten, Knoten or Sonderbauwerk results tagged with the Rechenlauf number.
 * A null or unsuccessful response yields an empty collection instead of an exception.
 * SetLaengsschnitt must be called before GetWasserstandResultsAsync, which resolves each row's
 * Kante name to its upper and lower Schacht. ContainsExtranResult checks whether an open database
 * carries EXTRAN results.
 */
using FogPro.Grpc;
using FogProModule.Laengsschnitt.Drawing;
using Google.Protobuf.Collections;
using Evdania.Extran.Data.DataObjects;
using Evdania.ViewerSrv.Proto;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Laengsschnitt
{
    internal class GrpcLaengsschnittResultAccessor : ISqlLaengsschnittResultAccessor
    {
        /// <summary>
        /// Read only by GetWasserstandResultsAsync to look up Kanten by name.
        /// </summary>
        private GipsLaengsschnittDOWrapper Laengsschnitt;

        public void SetLaengsschnitt(GipsLaengsschnittDOWrapper laengsschnitt)
        {
            Laengsschnitt = laengsschnitt;
        }

        /// <summary>
        /// The query must return columns in this order: 0 Id, 1 vMax, 2 qMax, 3 vTrocken, 4
        /// qTrocken, 5 Name, 6 tVollEinzel, 7 tTrockenEinzel.
        /// </summary>
        public async Task<EvdaniaLaengsschnittKantenResults> GetRohrResultsAsync(int rechenlaufNr, string resultDatabase, string query)
        {
            EvdaniaLaengsschnittKantenResults rohrResults = new EvdaniaLaengsschnittKantenResults();
            TableDataResponse result = await ResultManager.ResultManager.Manager.Client.GetTabularData(resultDatabase, "EXTRAN", query);
            // Covers a null response, a null status and a false Success alike.
            if (result?.Status?.Success != true)
                return rohrResults;

            foreach (var row in result.Rows)
            {
                rohrResults.Add(new EvdaniaLaengsschnittKanteResult
                {
                    Id = (int)row.Values[0].IntValue,
                    RechenlaufNr = rechenlaufNr,
                    vMax = row.Values[1].DoubleValue,
                    qMax = row.Values[2].DoubleValue,
                    vTrocken = row.Values[3].DoubleValue,
                    qTrocken = row.Values[4].DoubleValue,
                    Name = row.Values[5].StringValue,
                    tVollEinzel = row.Values[6].DoubleValue,
                    tTrockenEinzel = row.Values[7].DoubleValue
                });
            }

            return rohrResults;
        }

        /// <summary>
        /// Each row yields two Knoten results, one per Schacht, so n rows give 2n entries; a
        /// Schacht shared by two Kanten in the list appears twice.
        /// </summary>
        public async Task<List<EvdaniaLaengsschnittKnotenResult>> GetWasserstandResultsAsync(int rechenlaufNr, string resultDatabase, string query)
        {
            List<EvdaniaLaengsschnittKnotenResult> wasserstandResults = new List<EvdaniaLaengsschnittKnotenResult>();
            TableDataResponse result = await ResultManager.ResultManager.Manager.Client.GetTabularData(resultDatabase, "EXTRAN", query);
            if (result?.Status?.Success != true)
                return wasserstandResults;

            foreach (var row in result.Rows)
            {
                double wsHAbsOben = row.Values[1].DoubleValue;
                double wsHAbsUnten = row.Values[2].DoubleValue;
                double wsHRelOben = row.Values[3].DoubleValue;
                double wsHRelUnten = row.Values[4].DoubleValue;
                string kante = row.Values[5].StringValue;

                // double.MinValue marks a dry-weather value that could not be read.
                double wsHRelTrockenOben = double.MinValue;
                double wsHRelTrockenUnten = double.MinValue;
                double wsHAbsTrockenOben = double.MinValue;
                double wsHAbsTrockenUnten = double.MinValue;
                // Dry-weather columns 6 to 9 may be absent or of another type; an
                // InvalidCastException or ArgumentOutOfRangeException keeps the remaining values at
                // double.MinValue, while values already read stay set.
                try
                {
                    wsHRelTrockenOben = row.Values[6].DoubleValue;
                    wsHRelTrockenUnten = row.Values[7].DoubleValue;
                    wsHAbsTrockenOben = row.Values[8].DoubleValue;
                    wsHAbsTrockenUnten = row.Values[9].DoubleValue;
                }
                catch (System.InvalidCastException )
                { }
                catch (System.ArgumentOutOfRangeException )
                { }

                // First throws InvalidOperationException when no Kante of the section has the
                // row's name, and fails if SetLaengsschnitt was never called.
                var current = Laengsschnitt.KantenRefs.First(el => el.Name == kante);

                wasserstandResults.Add(new EvdaniaLaengsschnittKnotenResult()
                {
                    Name = current.SchachtOben,
                    RechenlaufNr = rechenlaufNr,
                    WasserstandAbsolut = wsHAbsOben,
                    WasserstandRelativ = wsHRelOben,
                    WasserstandTrockenAbsolut = wsHAbsTrockenOben,
                    WasserstandTrockenRelativ = wsHRelTrockenOben
                });

                wasserstandResults.Add(new EvdaniaLaengsschnittKnotenResult()
                {
                    Name = current.SchachtUnten,
                    RechenlaufNr = rechenlaufNr,
                    WasserstandAbsolut = wsHAbsUnten,
                    WasserstandRelativ = wsHRelUnten,
                    WasserstandTrockenAbsolut = wsHAbsTrockenUnten,
                    WasserstandTrockenRelativ = wsHRelTrockenUnten
                });
            }

            return wasserstandResults;
        }
        /// <summary>
        /// Expects only four columns: 0 Id, 1 vMax, 2 qMax, 3 Name; the dry-weather and time fields
        /// keep their defaults.
        /// </summary>
        public async Task<EvdaniaLaengsschnittKantenResults> GetSonderbauwerkResultsAsync(int rechenlaufNr, string resultDatabase, string query)
        {
            EvdaniaLaengsschnittKantenResults sonderbauwerkResults = new EvdaniaLaengsschnittKantenResults();
            TableDataResponse result = await ResultManager.ResultManager.Manager.Client.GetTabularData(resultDatabase, "EXTRAN", query);
            if (result?.Status?.Success != true)
                return sonderbauwerkResults;

            foreach (var row in result.Rows)
            {
                sonderbauwerkResults.Add(new EvdaniaLaengsschnittKanteResult()
                {
                    Id = (int)row.Values[0].IntValue,
                    RechenlaufNr = rechenlaufNr,
                    vMax = row.Values[1].DoubleValue,
                    qMax = row.Values[2].DoubleValue,

                    Name = row.Values[3].StringValue
                });
            }

            return sonderbauwerkResults;
        }

        /// <summary>
        /// True only if an open database with exactly this name lists EXTRAN among its result
        /// types; a database that is not open gives false.
        /// </summary>
        public async Task<bool> ContainsExtranResult(string resultDatabase)
        {
            var openResults = await ResultManager.ResultManager.Manager.Client.GetOpenDatabasesInfo();
            var resultDb = openResults.DatabaseInfos.FirstOrDefault(d => d.Datenbank == resultDatabase);
            return resultDb?.ResultTypes.Contains("EXTRAN") ?? false;
        }
    }
}
