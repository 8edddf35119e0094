// Stand-in for the maker's result viewer program HE-ViewerSrv: serves the viewer's gRPC protocol on a named pipe over SQLite result databases.
using HeViewerSrvStub;
using Microsoft.AspNetCore.Server.Kestrel.Core;

// Arguments as ResultManager.StartServerProcess passes them: the temp file that receives the
// pipe name, then the result databases to open.
if (args.Length < 1)
{
    Console.Error.WriteLine("Aufruf: HE-ViewerSrv <Temp-Datei> [Ergebnisdatenbank ...]");
    return 1;
}

var databases = new ResultDatabases();
foreach (var path in args.Skip(1))
{
    Console.WriteLine(databases.Open(path).Message);
}

// Unique per process; on Linux the pipe is the Unix domain socket that NamedPipeClientStream
// looks for under the temp folder.
string pipeName = $"HE-ViewerSrv-{Environment.ProcessId}-{Guid.NewGuid():N}";
string socketPath = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    if (OperatingSystem.IsWindows())
        kestrel.ListenNamedPipe(pipeName, listen => listen.Protocols = HttpProtocols.Http2);
    else
        kestrel.ListenUnixSocket(socketPath, listen => listen.Protocols = HttpProtocols.Http2);
});
builder.Services.AddGrpc();
builder.Services.AddSingleton(databases);

var app = builder.Build();
app.MapGrpcService<GreeterService>();
app.MapGrpcService<ViewerService>();

await app.StartAsync();
File.WriteAllText(args[0], pipeName);
Console.WriteLine($"HE-ViewerSrv (Prozess {Environment.ProcessId}) wartet auf Pipe {pipeName}");

await app.WaitForShutdownAsync();
databases.Dispose();
if (!OperatingSystem.IsWindows()) File.Delete(socketPath);
return 0;
