using System.Diagnostics;
using System.Text;
using Microsoft.Data.Sqlite;

// Client keeps the server's process id in a static field, so two clients must not connect at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FogPro.Grpc.Tests
{
    /// <summary>
    /// The replacement HE-ViewerSrv, started as ResultManager starts the real one: a temp file
    /// that receives the pipe name, then the databases to open.
    /// </summary>
    internal sealed class ViewerServer : IDisposable
    {
        private readonly string _tmpFile = Path.GetTempFileName();
        private readonly StringBuilder _output = new();

        public Process Process { get; }
        public string PipeName { get; private set; }

        private ViewerServer(string[] databases)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "HE-ViewerSrv.dll"));
            start.ArgumentList.Add(_tmpFile);
            foreach (var db in databases) start.ArgumentList.Add(db);
            Process = new Process { StartInfo = start };
            Process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            Process.Start();
            Process.BeginOutputReadLine();
        }

        public static async Task<ViewerServer> StartAsync(params string[] databases)
        {
            var server = new ViewerServer(databases);
            for (int i = 0; i < 150 && string.IsNullOrEmpty(server.PipeName); i++)
            {
                await Task.Delay(100);
                server.PipeName = File.ReadAllText(server._tmpFile);
            }
            Assert.False(string.IsNullOrEmpty(server.PipeName), "server wrote no pipe name");
            return server;
        }

        public async Task<Client> ConnectAsync()
        {
            var client = new Client();
            await client.StartClient(PipeName, Process.Id);
            Assert.True(client.CanOpenDb);
            return client;
        }

        /// <summary>Waits a little for a line the server prints.</summary>
        public async Task<bool> PrintedAsync(string line)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (_output)
                {
                    if (_output.ToString().Contains(line)) return true;
                }
                await Task.Delay(100);
            }
            return false;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill(true);
            Process.Dispose();
            File.Delete(_tmpFile);
            // A killed server leaves its socket behind.
            if (!OperatingSystem.IsWindows() && PipeName != null) File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName));
        }
    }

    /// <summary>
    /// A small SQLite result database: result types EXTRAN and HYSTEM, a pipe table with typed
    /// columns and the hydrograph table that 003's flow query reads.
    /// </summary>
    internal static class ResultDb
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), $"FogProGrpcTest-{Guid.NewGuid():N}.db");
            using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = """
                CREATE TABLE ResultTypes (Name TEXT);
                INSERT INTO ResultTypes VALUES ('EXTRAN'), ('HYSTEM');
                CREATE TABLE Rohr (Id INTEGER, Name VARCHAR(20), Laenge REAL, Aktiv BOOLEAN, geometry TEXT);
                INSERT INTO Rohr VALUES (1, 'R1', 12.5, 1, 'LINESTRING (0 0, 10 0)'), (2, 'R2', NULL, 0, NULL);
                CREATE TABLE LAU_GL_EL (Kante TEXT, Durchfluss REAL);
                INSERT INTO LAU_GL_EL VALUES ('R1', NULL), ('R1', 1.5), ('R1', -0.2), ('R1', 3.0);
                """;
            command.ExecuteNonQuery();
            return path;
        }
    }
}
