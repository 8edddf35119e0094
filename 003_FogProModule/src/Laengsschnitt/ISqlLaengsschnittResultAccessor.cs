/*
 * Reads calculation results for a Laengsschnitt asynchronously. Rohr and Sonderbauwerk results
 * come back as EvdaniaLaengsschnittKantenResults and Wasserstand results as a list of node
 * results, each selected by run number, result database and query. A separate check tells whether
 * a result database holds Extran results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FogProModule.Laengsschnitt.Drawing;

namespace FogProModule.Laengsschnitt
{
    public interface ISqlLaengsschnittResultAccessor
    {
        /// <summary>
        /// None of the result queries takes a Laengsschnitt parameter, so the wrapper given here is
        /// how one is supplied.
        /// </summary>
        void SetLaengsschnitt(GipsLaengsschnittDOWrapper laengsschnitt);

        /// <summary>
        /// The run number, result database and query select which results are read.
        /// </summary>
        Task<EvdaniaLaengsschnittKantenResults> GetRohrResultsAsync(int rechenlaufNr, string resultDatabase, string query);

        Task<List<EvdaniaLaengsschnittKnotenResult>> GetWasserstandResultsAsync(int rechenlaufNr, string resultDatabase, string query);

        Task<EvdaniaLaengsschnittKantenResults> GetSonderbauwerkResultsAsync(int rechenlaufNr, string resultDatabase, string query);

        /// <summary>
        /// Takes only the database name, with no run number or query.
        /// </summary>
        Task<bool> ContainsExtranResult(string resultDatabase);
    }
}
