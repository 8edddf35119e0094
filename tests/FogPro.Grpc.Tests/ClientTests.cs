/*
 * Runs the gRPC Client against a real viewer server process started by ViewerServer and checks
 * each call's answer. Most tests start a server, often with a fresh SQLite result database from
 * ResultDb.Create passed as a startup argument, then connect through ConnectAsync, which requires
 * CanOpenDb to be true. One test runs without any server and checks that every call gives an empty
 * or default answer. Calls that only make the server show something are checked through
 * PrintedAsync, which looks for the line in the server's redirected output.
 */
using Evdania.ViewerSrv.Proto;

namespace FogPro.Grpc.Tests
{
    public class ClientTests
    {
        [Fact]
        public async Task StartClient_ConnectsOnlyWhenTheServerAnswersWithTheStartedProcessId()
        {
            // Disposing at the end of the test kills the server if it still runs and deletes its
            // temp file and leftover socket.
            using var server = await ViewerServer.StartAsync();
            var client = new Client();

            // StartClient returns the pipe name it was given, and the connection counts only when
            // the real server process id is passed.
            Assert.Equal(server.PipeName, await client.StartClient(server.PipeName, server.Process.Id));
            Assert.True(client.CanOpenDb);
            // The server greets with the caller's process id, which shows that it received this
            // test process's id.
            Assert.True(await server.PrintedAsync($"Hallo von Prozess {Environment.ProcessId}"));

            // A second client that passes the id plus one is refused, although the pipe name is
            // the same.
            var other = new Client();
            await other.StartClient(server.PipeName, server.Process.Id + 1);
            Assert.False(other.CanOpenDb);
        }

        [Fact]
        public async Task WithoutServer_CannotOpenDbAndCallsAnswerEmpty()
        {
            var client = new Client();
            // A fresh random pipe name means no server listens on it.
            string pipe = $"FogProGrpcTest-{Guid.NewGuid():N}";

            // StartClient still returns the pipe name when nothing answers; only CanOpenDb reports
            // the failure.
            Assert.Equal(pipe, await client.StartClient(pipe, 1));
            Assert.False(client.CanOpenDb);
            // Without a connection each call returns an empty or default result instead of
            // throwing: an empty list, a null Status, no database infos and a null MainNode.
            Assert.Empty(await client.OpenDb("x.db"));
            Assert.Null((await client.GetTabularData("x.db", "EXTRAN", "SELECT 1")).Status);
            Assert.Empty((await client.GetOpenDatabasesInfo()).DatabaseInfos);
            Assert.Null((await client.GetTreeViewStructure("x.db", "EXTRAN")).MainNode);
        }

        [Fact]
        public async Task OpenDb_ListsResultTypes_EmptyForAMissingFile()
        {
            string db = ResultDb.Create();
            using var server = await ViewerServer.StartAsync();
            var client = await server.ConnectAsync();

            // These are the two names ResultDb.Create inserts into its ResultTypes table, in that
            // order.
            Assert.Equal(new[] { "EXTRAN", "HYSTEM" }, await client.OpenDb(db));
            // A path that does not exist gives an empty list, not an error.
            Assert.Empty(await client.OpenDb(db + ".fehlt"));
        }

        [Fact]
        public async Task GetTabularData_GivesTypedColumnsAndNulls()
        {
            string db = ResultDb.Create();
            // Passing the database to StartAsync makes the server open it at startup, so no OpenDb
            // call is needed.
            using var server = await ViewerServer.StartAsync(db);
            var client = await server.ConnectAsync();

            // Rohr declares INTEGER, VARCHAR, REAL, BOOLEAN and TEXT columns, which come back as
            // Integer, String, Double, Boolean and String; the geometry column arrives as its WKT
            // text.
            var table = await client.GetTabularData(db, "EXTRAN", "SELECT Id, Name, Laenge, Aktiv, geometry FROM Rohr ORDER BY Id");

            Assert.True(table.Status.Success);
            Assert.Equal(new[] { DataType.Integer, DataType.String, DataType.Double, DataType.Boolean, DataType.String },
                table.ColumnMetadata.Select(c => c.Type));
            var first = table.Rows[0].Values;
            Assert.Equal((1L, "R1", 12.5, true, "LINESTRING (0 0, 10 0)"),
                (first[0].IntValue, first[1].StringValue, first[2].DoubleValue, first[3].BoolValue, first[4].StringValue));
            // Row 2 stores NULL for Laenge, which leaves the value's oneof unset instead of
            // holding a zero.
            Assert.Equal(Value.ValueOneofCase.None, table.Rows[1].Values[2].ValueCase);
            // Row 2 stores 0 in Aktiv.
            Assert.False(table.Rows[1].Values[3].BoolValue);

            // 003's flow query: aggregates have no declared type, their values decide.
            var flows = await client.GetTabularData(db, "EXTRAN", "SELECT Kante, MAX(Durchfluss) as DurchflussMax, MIN(Durchfluss) as DurchflussMin FROM LAU_GL_EL GROUP BY Kante");
            // R1's flow values are NULL, 1.5, -0.2 and 3.0. MAX and MIN skip the NULL and give 3.0
            // and -0.2.
            Assert.Equal(DataType.Double, flows.ColumnMetadata[1].Type);
            Assert.Equal((3.0, -0.2), (flows.Rows[0].Values[1].DoubleValue, flows.Rows[0].Values[2].DoubleValue));
            // An expression is typed by all its values, not by the first row's 0.
            var filled = await client.GetTabularData(db, "EXTRAN", "SELECT Kante, COALESCE(Durchfluss, 0) AS Q FROM LAU_GL_EL");
            // Row 1's flow is NULL, so COALESCE turns it into the integer 0. The column is still
            // Double because the other rows hold REAL values, and row 2 gives 1.5.
            Assert.Equal((DataType.Double, 1.5), (filled.ColumnMetadata[1].Type, filled.Rows[1].Values[1].DoubleValue));
        }

        [Fact]
        public async Task GetTabularData_FailsForBadSqlAndForADatabaseNotOpen()
        {
            string db = ResultDb.Create();
            using var server = await ViewerServer.StartAsync(db);
            var client = await server.ConnectAsync();

            // Rohr has no column Nichts, so the query fails and the message names that column.
            var bad = await client.GetTabularData(db, "EXTRAN", "SELECT Nichts FROM Rohr");
            Assert.False(bad.Status.Success);
            Assert.Contains("Nichts", bad.Status.Message);

            // A newly created database that the server never opened is refused, and no rows come
            // back.
            var notOpen = await client.GetTabularData(ResultDb.Create(), "EXTRAN", "SELECT * FROM Rohr");
            Assert.False(notOpen.Status.Success);
            Assert.Empty(notOpen.Rows);
        }

        [Fact]
        public async Task GetOpenDatabasesInfo_ListsOpenDatabasesAndTheActiveOne()
        {
            string first = ResultDb.Create(), second = ResultDb.Create();
            using var server = await ViewerServer.StartAsync(first);
            var client = await server.ConnectAsync();
            // The first database was opened at server start and the second one only now.
            await client.OpenDb(second);
            await client.SetActiveDb(second, "HYSTEM");

            IOpenDatabasesInfo info = await client.GetOpenDatabasesInfo();
            // Databases are listed in the order they were opened.
            Assert.Equal(new[] { first, second }, info.DatabaseInfos.Select(d => d.Datenbank));
            Assert.Contains("EXTRAN", info.DatabaseInfos.First(d => d.Datenbank == first).ResultTypes);
            Assert.Equal((second, "HYSTEM"), (info.ActiveDatabase, info.ActiveResultType));

            // Closing the active database also clears the active selection.
            await client.CloseDb(second);
            info = await client.GetOpenDatabasesInfo();
            Assert.Equal(new[] { first }, info.DatabaseInfos.Select(d => d.Datenbank));
            // With no active database left, ActiveDatabase is an empty string, not null.
            Assert.Equal("", info.ActiveDatabase);
        }

        [Fact]
        public async Task GetTreeViewStructure_HasTheDatabaseTables()
        {
            string db = ResultDb.Create();
            using var server = await ViewerServer.StartAsync(db);
            var client = await server.ConnectAsync();

            ITreeViewStructure tree = await client.GetTreeViewStructure(db, "EXTRAN");

            // The main node shows only the file name of the database path.
            Assert.Equal((db, "EXTRAN", Path.GetFileName(db)), (tree.Datenbank, tree.ResultType, tree.MainNode.DisplayName));
            // The ResultTypes table of the test database is not listed; only LAU_GL_EL and Rohr
            // appear, in this order.
            Assert.Equal(new[] { "LAU_GL_EL", "Rohr" }, tree.MainNode.Nodes.Select(n => n.Name));
            // A table node's tooltip lists its columns, separated by commas.
            Assert.Equal("Kante, Durchfluss", tree.MainNode.Nodes[0].Tooltip);
        }

        [Fact]
        public async Task ShowCalls_AreShownByTheServer()
        {
            using var server = await ViewerServer.StartAsync();
            var client = await server.ConnectAsync();

            await client.ShowCurve("Schacht", "S1");
            await client.ShowTable("Rohr", "Rohre");
            await client.ShowCurveDialog();
            await client.CloseWindows("a.db");

            // Each show call makes the server print a German line that names its arguments.
            Assert.True(await server.PrintedAsync("Kurve anzeigen: Schacht S1"));
            Assert.True(await server.PrintedAsync("Tabelle anzeigen: Rohr (Rohre)"));
            Assert.True(await server.PrintedAsync("Kurvendialog anzeigen"));
            Assert.True(await server.PrintedAsync("Fenster schließen: a.db"));
        }

        [Fact]
        public async Task CloseViewerSrvConnection_ClosesTheClientAndEndsTheServer()
        {
            string db = ResultDb.Create();
            using var server = await ViewerServer.StartAsync(db);
            var client = await server.ConnectAsync();

            // The close call returns nothing to await; after it the client can no longer open
            // databases.
            client.CloseViewerSrvConnection();

            Assert.False(client.CanOpenDb);
            Assert.Empty(await client.OpenDb(db));
            // The server process ends on its own within 15 seconds, so Dispose does not have to
            // kill it.
            Assert.True(server.Process.WaitForExit(15000));
        }
    }
}
