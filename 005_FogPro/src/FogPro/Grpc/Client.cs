using GrpcDotNetNamedPipes;
using Evdania.ViewerSrv.Proto;

namespace FogPro.Grpc
{
    /// <summary>
    /// Thin wrapper over the viewer's gRPC service on a local named pipe. Every call is a no-op or
    /// returns an empty reply while the client is closed, and swallows RPC failures the same way.
    /// </summary>
    public class Client
    {
        private NamedPipeChannel? _channel = null;
        private HeViewerSrv.HeViewerSrvClient? _heViewerSrvClient = null;

        /// <summary>
        /// Startet den Client-Server-IPC-Dienst und gibt die Channel-ID zurück.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public async Task<string> StartClient(string pipe, int id)
        {
            if (string.IsNullOrEmpty(pipe)) throw new ArgumentException("Pipe-Name ist leer.");

            // ProcessId is static, so it is shared by all Client instances; the last StartClient
            // call sets it.
            ProcessId = id;
            _channel = new NamedPipeChannel(".", pipe);
            try
            {
                var hello = new Greeter.GreeterClient(_channel);
                _heViewerSrvClient = new HeViewerSrv.HeViewerSrvClient(_channel);

                var isConnected = await CheckServerResponds(hello);

                // This is the only place that opens the client. If the check throws, _isClosed
                // keeps its previous value, which is true on the first start.
                _isClosed = !isConnected;
            }
            catch (Exception) { }

            // The pipe name comes back even when the viewer did not answer. Use CanOpenDb to learn
            // whether the connection is up.
            return pipe;
        }

        /// <summary>
        /// Überprüft, ob der Server antwortet. 
        /// </summary>
        /// <param name="hello"></param>
        /// <returns></returns>
        public static async Task<bool> CheckServerResponds(Greeter.GreeterClient hello)
        {
            var id = System.Diagnostics.Process.GetCurrentProcess().Id;
            var reply = await hello.SayHelloAsync(new HelloRequest { Name = id.ToString() });

            // The reply must echo the id passed to StartClient (the static ProcessId), not the id
            // sent in the request. StartClient must therefore set ProcessId before calling this
            // check.
            if (reply.Message != ProcessId.ToString())
                return false;

            return true;
        }

        /// <summary>
        /// Wenn wir darauf das erste Mal nutzen, wird es nicht Gestartet
        /// Daher muss der Server am anfang geschlossen werden.
        /// </summary>

        private bool _isClosed = true;
        /// <summary>
        /// _heViewerSrvClient is dereferenced only after this flag is false, and it only becomes
        /// false after StartClient has created the client.
        /// </summary>
        public bool CanOpenDb => !_isClosed;

        /// <summary>
        /// Der process neben dem wir aufgerufen wurden
        /// </summary>
        private static int ProcessId { get; set; } = 0;

        /// <summary>
        /// Öffnet die Datenbank und gibt die ResultTypes zurück.
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public async Task<List<string>> OpenDb(string dbName)
        {
            List<string> resultTypes = new List<string>();
            try
            {
                // A closed client and a failed RPC both yield an empty list, so callers cannot
                // tell them apart.
                if (_isClosed) return resultTypes;
                // Das RPC-Aufruf-Objekt
                var reply = await _heViewerSrvClient.OpenDbAsync(new StandardRequest { Name = dbName });
                // ResultTypes is a repeated protobuf field, copied here into a plain list.
                resultTypes.AddRange(reply.ResultTypes);
            }
            catch (Exception) { }

            return resultTypes;
        }
        /// <summary>
        /// Schließt alle Vorgänge dieses DbNamens.
        /// Hat jetzt keinen Rückgabe wert.
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public async Task CloseDb(string dbName)
        {
            if (_isClosed) return;
            try
            {
                await _heViewerSrvClient.CloseDbAsync(new StandardRequest { Name = dbName });
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Sind nur TreeView Knoten die ein Fenster haben (das TableView) davon Schließt er alle Fenster.
        /// Wird auf das Tabellenfenster hin zugeschrieben. So sollte es auch einfach bleiben. 
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public async Task CloseWindows(string dbName)
        {
            if (_isClosed) return;
            try
            {
                await _heViewerSrvClient.CloseWindowsAsync(new StandardRequest { Name = dbName });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Wir benötigen eine Methode zum Aktivieren des RZ-Modells und des Ragebnistyp
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="resultType"></param>
        /// <returns></returns>
        public async Task SetActiveDb(string dbName, string resultType)
        {
            if (_isClosed) return;
            try
            {
                await _heViewerSrvClient.SetActiveDbAsync(new DbRequest { Name = dbName, ResultType = resultType });
            }
            catch (Exception e)
            {
            }
        }
        public async Task<TableDataResponse> GetTabularData(string dbName, string resultType, string query)
        {
            // Callers receive an empty TableDataResponse, never null, both when closed and on
            // failure.
            if (_isClosed) return new TableDataResponse();
            try
            {
                return await _heViewerSrvClient.GetTabularDataAsync(new SqlRequest { DbName = dbName, ResultTyp = resultType, Query = query });
            }
            catch (Exception e)
            {
            }
            return new TableDataResponse();
        }

        /// <summary>
        /// Zur GetTreeViewStructure verwenden wir der Einfachheitswegen noch den DbRequest.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="resultType"></param>
        /// <returns></returns>
        public async Task<ITreeViewStructure> GetTreeViewStructure(string dbName, string resultType)
        {
            // The empty reply is returned as ITreeViewStructure, so callers always get a non-null
            // object.
            if (_isClosed) return new TreeViewStructureReply();
            try
            {
                return await _heViewerSrvClient.GetTreeViewStructureAsync(new DbRequest { Name = dbName, ResultType = resultType });
            }
            catch (Exception e)
            {
            }
            return new TreeViewStructureReply();
        }

        /// <summary>
        /// Wir müssen wissen, welche Datenbanken tatsächlich offen sind. 
        /// </summary>
        /// <returns></returns>
        public async Task<IOpenDatabasesInfo> GetOpenDatabasesInfo()
        {
            // An empty reply means no open databases are known, whether the client is closed or
            // the call failed.
            if (_isClosed) return new OpenDatabasesInfoReply();
            try
            {
                return await _heViewerSrvClient.GetOpenDatabasesInfoAsync(new StandardRequest());
            }
            catch (Exception e)
            {
            }
            return new OpenDatabasesInfoReply();
        }

        /// <summary>
        /// Zeigt eine Tabelle an
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="displayName"></param>
        public async Task ShowTable(string tableName, string displayName)
        {
            if (_isClosed) return;
            try
            {
                await _heViewerSrvClient.ShowTableAsync(new ShowTableRequest { Name = tableName, DisplayName = displayName });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Zeigt eine Kurve an
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="name"></param>
        public async Task ShowCurve(string typ, string name)
        {
            if (_isClosed) return;
            try
            {
                await _heViewerSrvClient.ShowCurveAsync(new DbObjectRequest { Name = name, Typ = typ });
            }
            catch (Exception e)
            {
            }
        }
 
        /// <summary>
        /// PlotViewer anzeigen um eine Kurve hinzuzufügen
        /// </summary>
        public async Task ShowCurveDialog()
        {
            if (_isClosed) return;
            try
            {
                // The request is reused with an empty Name.
                await _heViewerSrvClient.ShowCurveDialogAsync(new StandardRequest { Name = "" });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Schließen die Verbindung zum Server
        /// </summary>
        public async Task CloseViewerSrvConnectionAsync()
        {
            // An already closed client does not ask the viewer to close again.
            if (_isClosed) return;
            // Schließt den Prozess (falls er von außermhalb gestartet werden muss)
            try
            {
                await _heViewerSrvClient.CloseViewerSrvConnectionAsync(new StandardRequest { Name = "" });
            }
            catch (Exception e)
            {
            }
            
            try { 
            if (_channel != null)
            {
                    // The channel reference is dropped here, and later calls are gated by
                    // _isClosed.
                    _channel = null;
                    _isClosed = true;
                }
            }
            catch (Exception e) { }
            // Set again outside the block so the client ends closed even when _channel was already
            // null or the RPC failed.
            _isClosed = true;
        }
        /// <summary>
        /// Schließt die Verbindung zum Server synchron.
        /// </summary>
        public void CloseViewerSrvConnection()
        {
            if (_isClosed) return;
            // Schließt den Prozess (falls er von außermhalb gestartet werden muss)
            try
            {
                // This call blocks the calling thread until the viewer answers or the call fails.
                _heViewerSrvClient.CloseViewerSrvConnection(new StandardRequest { Name = "" });
            }
            catch (Exception e)
            {
            }

            _channel = null;
            // Marked closed regardless of whether the close request succeeded.
            _isClosed = true;
        }
    }
}
