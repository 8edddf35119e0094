// Stand-in for the gRPC services of the maker's HE-ViewerSrv: handshake, result databases, and display calls that print what they would show.
using Evdania.ViewerSrv.Proto;
using Grpc.Core;

namespace HeViewerSrvStub
{
    public class GreeterService : Greeter.GreeterBase
    {
        /// <summary>
        /// Answers with this process's id, which the client compares with the id of the process it
        /// started.
        /// </summary>
        public override Task<HelloReply> SayHello(HelloRequest request, ServerCallContext context)
        {
            Console.WriteLine($"Hallo von Prozess {request.Name}");
            return Task.FromResult(new HelloReply { Message = Environment.ProcessId.ToString() });
        }
    }

    public class ViewerService : HeViewerSrv.HeViewerSrvBase
    {
        private readonly ResultDatabases _databases;
        private readonly IHostApplicationLifetime _lifetime;

        public ViewerService(ResultDatabases databases, IHostApplicationLifetime lifetime)
        {
            _databases = databases;
            _lifetime = lifetime;
        }

        public override Task<OpenDbReply> OpenDb(StandardRequest request, ServerCallContext context)
            => Task.FromResult(_databases.Open(request.Name));

        public override Task<StandardReply> CloseDb(StandardRequest request, ServerCallContext context)
            => Task.FromResult(_databases.Close(request.Name));

        public override Task<StandardReply> SetActiveDb(DbRequest request, ServerCallContext context)
            => Task.FromResult(_databases.SetActive(request.Name, request.ResultType));

        public override Task<TableDataResponse> GetTabularData(SqlRequest request, ServerCallContext context)
            => Task.FromResult(_databases.Query(request.DbName, request.Query));

        public override Task<TreeViewStructureReply> GetTreeViewStructure(DbRequest request, ServerCallContext context)
            => Task.FromResult(_databases.Tree(request.Name, request.ResultType));

        public override Task<OpenDatabasesInfoReply> GetOpenDatabasesInfo(StandardRequest request, ServerCallContext context)
            => Task.FromResult(_databases.Info());

        public override Task<StandardReply> CloseWindows(StandardRequest request, ServerCallContext context)
            => Shown($"Fenster schließen: {request.Name}");

        public override Task<StandardReply> ShowTable(ShowTableRequest request, ServerCallContext context)
            => Shown($"Tabelle anzeigen: {request.Name} ({request.DisplayName})");

        public override Task<StandardReply> ShowCurve(DbObjectRequest request, ServerCallContext context)
            => Shown($"Kurve anzeigen: {request.Typ} {request.Name}");

        public override Task<StandardReply> ShowCurveDialog(StandardRequest request, ServerCallContext context)
            => Shown("Kurvendialog anzeigen");

        /// <summary>
        /// Answers, then ends the server once the answer has gone out.
        /// </summary>
        public override Task<StandardReply> CloseViewerSrvConnection(StandardRequest request, ServerCallContext context)
        {
            context.GetHttpContext().Response.OnCompleted(() =>
            {
                _lifetime.StopApplication();
                return Task.CompletedTask;
            });
            Console.WriteLine("Verbindung geschlossen, Server endet.");
            return Task.FromResult(new StandardReply { Success = true, Message = "Server endet." });
        }

        // This server has no windows: a display call prints what it would show.
        private static Task<StandardReply> Shown(string text)
        {
            Console.WriteLine(text);
            return Task.FromResult(new StandardReply { Success = true, Message = text });
        }
    }
}
