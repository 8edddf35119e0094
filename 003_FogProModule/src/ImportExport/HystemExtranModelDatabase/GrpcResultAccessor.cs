/*
 * Reads simulation results through the shared ResultManager gRPC client rather than opening the
 * SQLite file in this process. Each query method sends the file name, a source tag (ZEBEV or
 * EXTRAN) and an SQL statement. It returns an empty list when the response is missing or
 * unsuccessful, and otherwise maps each row to a DTO by column position. OpenDb asks the server to
 * open the file through the same client.
 */
using FogProModule.ResultManager;
using Evdania.HE_Editor.Core;
using Evdania.ViewerSrv.Proto;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;

namespace FogProModule.ImportExport.HystemExtranModelDatabase
{
    internal class GrpcResultAccessor : ISqlResultAccessor
    {
        // Open an SQLite database using gRPC call
        public async Task OpenDb(string dateiname)
        {
            await ResultManager.ResultManager.Manager.Client.OpenDb(dateiname);
        }

        // Method to execute the SQL query and parse the results using gRPC call
        public async Task<List<ZebevRohrDTO>> GetZebevDataAsync(string dateiname)
        {
            TableDataResponse? response = await ResultManager.ResultManager.Manager.Client.GetTabularData(dateiname, "ZEBEV" ,"SELECT Name, Profiltyp, Geometrie1, Planungsstatus FROM Rohr");
            // A null response, a null status and a false Success flag are treated alike and all
            // give an empty list.
            if (response?.Status?.Success != true)
            {
                return [];
            }
            // Parse the response rows into ZebevRohrDTO objects
            List<ZebevRohrDTO> results = [];
            // Value indexes follow the SELECT column order: 0 Name, 1 Profiltyp, 2 Geometrie1, 3
            // Planungsstatus. The integer codes are cast straight to the enum types without a
            // range check.
            foreach (Evdania.ViewerSrv.Proto.Row row in response.Rows)
            {
                ZebevRohrDTO dto = new()
                {
                    Name = row.Values[0].StringValue,
                    Profiltyp = (Evdania.Extran.Simulation.EProfiltyp)row.Values[1].IntValue,
                    Geometrie1 = row.Values[2].DoubleValue,
                    Planungsstatus = (Evdania.Extran.Simulation.EPlanungsstatus)row.Values[3].IntValue
                };

                results.Add(dto);
            }

            return results;
        }

        public async Task<List<ExtranTransportelementDTO>> GetTransportelementDataAsync(string dateiname)
        {
            // UNION merges the Name and DurchflussTrocken rows of all eight tables into one
            // result. It drops rows that are identical in both columns, so one name can still
            // appear twice if its values differ.
            TableDataResponse? response = await ResultManager.ResultManager.Manager.Client.GetTabularData(dateiname, "EXTRAN","SELECT Name, DurchflussTrocken FROM Rohr UNION " +
                "SELECT Name, DurchflussTrocken FROM Pumpe UNION " +
                "SELECT Name, DurchflussTrocken FROM Wehr UNION " +
                "SELECT Name, DurchflussTrocken FROM Schieber UNION " +
                "SELECT Name, DurchflussTrocken FROM Drossel UNION " +
                "SELECT Name, DurchflussTrocken FROM GrundSeitenauslass UNION " +
                "SELECT Name, DurchflussTrocken FROM QRegler UNION " +
                "SELECT Name, DurchflussTrocken FROM HRegler");
            if (response?.Status?.Success != true)
            {
                return [];
            }

            List<ExtranTransportelementDTO> results = [];
            // Column 0 maps to Name and column 1 to DurchflussTrocken, whichever of the eight
            // tables the row came from.
            foreach (Evdania.ViewerSrv.Proto.Row row in response.Rows)
            {
                ExtranTransportelementDTO dto = new ExtranTransportelementDTO()
                {
                    Name = row.Values[0].StringValue,
                    DurchflussTrocken = row.Values[1].DoubleValue
                };

                results.Add(dto);
            }

            return results;
        }

        public async Task<List<ExtranTransportelementMaximalwerteDTO>> GetTransportelementMaximalwerteDataAsync(string dateiname)
        {
            // Kante from LAU_MAX_EL is stored in the DTO's Name property, with GanglinieVolumen at
            // index 1.
            TableDataResponse? response = await ResultManager.ResultManager.Manager.Client.GetTabularData(dateiname, "EXTRAN", "SELECT Kante, GanglinieVolumen FROM LAU_MAX_EL");
            if (response?.Status?.Success != true)
            {
                return [];
            }

            List<ExtranTransportelementMaximalwerteDTO> results = [];
            foreach (Evdania.ViewerSrv.Proto.Row row in response.Rows)
            {
                ExtranTransportelementMaximalwerteDTO dto = new ExtranTransportelementMaximalwerteDTO()
                {
                    Name = row.Values[0].StringValue,
                    GanglinieVolumen = row.Values[1].DoubleValue
                };

                results.Add(dto);
            }

            return results;
        }

        public async Task<List<ExtranTransportelementDurchlussMinMaxDTO>> GetTransportelementDurchflussMinMaxDataAsync(string dateiname)
        {
            // GROUP BY Kante gives one row per Kante with its largest and smallest Durchfluss. For
            // values 2.0, 5.0 and 3.5, the row carries 5.0 at index 1 and 2.0 at index 2.
            TableDataResponse? response = await ResultManager.ResultManager.Manager.Client.GetTabularData(dateiname, "EXTRAN", "SELECT Kante, MAX(Durchfluss) as DurchflussMax, MIN(Durchfluss) as DurchflussMin FROM LAU_GL_EL GROUP BY Kante");
            if (response?.Status?.Success != true)
            {
                return [];
            }

            List<ExtranTransportelementDurchlussMinMaxDTO> results = [];
            foreach (Evdania.ViewerSrv.Proto.Row row in response.Rows)
            {
                ExtranTransportelementDurchlussMinMaxDTO dto = new ExtranTransportelementDurchlussMinMaxDTO()
                {
                    Name = row.Values[0].StringValue,
                    DurchflussMax = row.Values[1].DoubleValue,
                    DurchflussMin = row.Values[2].DoubleValue
                };

                results.Add(dto);
            }

            return results;
        }

        public async Task CloseDb(string dateiname)
        {
        }
    }
}
