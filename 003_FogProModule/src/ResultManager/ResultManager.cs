/*
 * Runs one external HE-ViewerSrv server process, connects a Client to it, and hands both to the
 * result manager dock pane. StartServerForProject stores the project and starts the process on the
 * ArcGIS Pro worker thread. The process gets a temp file and the existing last-result databases as
 * arguments. The Client is then connected using a port read from that temp file. Show checks that
 * the process is still alive and can open databases before giving it to the pane, and resets
 * everything otherwise. The temp file, ProcessId, Client and the lazily built LastResultDatabases
 * are shared state that CloseServerConnection clears together.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogPro.Grpc;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.ResultManager.UI.ViewModels;
using FogProModule.Visualization2D;
using Evdania.Gis.Base;
using Evdania.Gis.Interfaces;
using Evdania.HE_Editor.Core;
using Evdania.IO;
using Evdania.IO.Logger;
using Evdania.ProgramManagement;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace FogProModule.ResultManager
{
    internal class ResultManager
    {
        /// <summary>
        /// Backing field of Manager, filled on the first read of Manager.
        /// </summary>
        internal static ResultManager manager;
        private string _tmpFile;
        private bool _serverHasStartet;
        private LastResultDatabases? _lastResultDatabases;

        private const string _dockPaneID = "FogProModule_ResultManagerUserControl";

        private ResultManagerViewModel _pane;
        private FogProProject? _project;
        internal static ResultManager Manager
        {
            get
            {
                if (manager == null)
                {
                    manager = new ResultManager();
                }
                return manager;
            }
        }    
        
        private async Task StartProcess()
        {
             await QueuedTask.Run(async () =>
            {
                // Leftover server processes are dealt with before a new temp file and process are
                // created.
                CheckProcessesBeforeStart();
                // GetTempFileName creates an empty file whose content ConnectWithRetryAsync later
                // reads as the port, so it exists before the server is started.
                _tmpFile = Path.GetTempFileName();

                // A failure here is only logged; the server still starts, with whatever
                // ExistingLastDatabaseFiles then holds.
                try
                {
                    // The first access to LastResultDatabases builds it from _project, so _project
                    // has to be set before this runs, as StartServerForProject does.
                    await LastResultDatabases.Read();
                }    
                catch (Exception e)
                {
                    Log.Message("Fehler bei LastResultDatabases:");
                    Log.Message(e);
                }

                Log.Message("TempFile für Server: " + _tmpFile);
                StartServerProcess();

                Log.Message(!_serverHasStartet ? "Server konnte nicht gestartet werden." : "Server gestartet");

            }); 
        }   
        
        private void CheckProcessesBeforeStart()
        {
            Process[]? processes  = Process.GetProcessesByName("HE-ViewerSrv");
            if (processes.Length > 0)
            {
                // Existing servers are killed only when exactly one ArcGISPro process runs; with
                // none or several, they are left running.
                if (Process.GetProcessesByName("ArcGISPro").Length == 1)
                {
                    foreach (var process in processes)
                    {
                        process.Kill();
                    }
                }
            }
        }

        private int ProcessId { get; set; }
        private void StartServerProcess()
        {
            // The temp file comes first, then each database path, every one quoted: temp file T
            // with databases A and B gives "T" "A" "B".
            string? serverArguments = "\"" + _tmpFile + "\"";
            ProcessId = 0;
            foreach (string filename in LastResultDatabases.ExistingLastDatabaseFiles.Keys)
            {
                serverArguments += " \"" + filename + "\"";
            }

            StarterHEViewerSrv? starterViewer = new StarterHEViewerSrv();
            // The result is only logged; the start is attempted either way.
            if (starterViewer.CheckStartable())
            {
                Log.Message("HE-ViewerSrv ist startbar.");
            }
            else
            {
                Log.Message("HE-ViewerSrv ist nicht startbar.");
            }

            // When the start fails, ProcessId stays 0, which StartServerForProject and Show treat
            // as no server.
            _serverHasStartet = starterViewer.StartWithArguments(serverArguments);

            if (_serverHasStartet)
            {
                ProcessId = starterViewer.ProcessId;
                Log.Message($"Server Prozess gestartet mit Id {ProcessId}");
            }
        }
        public Client Client { get; private set; }

        /// <summary>
        /// Creates and connects a Client only when none exists; if one already exists, nothing is
        /// tried and false is returned. Exceptions are logged and also yield false.
        /// </summary>
        private async Task<bool> StartClient()
        {
            bool isConnected = false;

            await QueuedTask.Run(async () =>
            {
                if (Client == null)
                {
                    Client = new Client();
                    try
                    {
                        isConnected = await ConnectWithRetryAsync();
                    }
                    catch (Exception e)
                    {
                        Log.Message(e);
                    }
                }    
            }); 
            return isConnected;
        }

        /// <summary>
        /// Needs a temp file from StartProcess that still exists; otherwise it throws before any
        /// attempt.
        /// </summary>
        public async Task<bool> ConnectWithRetryAsync()
        {
            if (_tmpFile == null)
                throw new InvalidOperationException("tmpFile darf nicht null sein.");
            if (!File.Exists(_tmpFile))
                throw new FileNotFoundException("tmpFile existiert nicht.", _tmpFile);

            bool isConnected = false;
            int retryDelay = 300; // Wartezeit in ms
            int maxRetries = 20; // Maximale Anzahl von Versuchen
            int tries = 0;

            // tries++ < maxRetries allows at most 20 passes, each waiting 300 ms first, so roughly
            // 6 s of waiting in total; an empty file or a failed StartClient uses up a pass.
            while (!isConnected && tries++ < maxRetries)
            {
                await Task.Delay(retryDelay); // Nutze asynchrone Wartezeit

                try
                {
                    string port = File.ReadAllText(_tmpFile);

                    // Überprüfe, ob der Inhalt gültig ist
                    if (String.IsNullOrEmpty(port))
                        continue;
                    await Client.StartClient(port, ProcessId);
                }
                catch (Exception e)
                {
                    Log.Message("Server noch nicht bereit: " + e.Message + ". Erneuter Versuch...");
                    Log.Message(e);
                    continue;
                }

                // A pass counts as connected only when the client reports it can open databases;
                // otherwise the loop tries again.
                isConnected = Client.CanOpenDb;
            }
            
            return isConnected;
        }

        internal LastResultDatabases LastResultDatabases
        {
            get
            {
                if (_lastResultDatabases == null)
                {
                    // Built from _project as it is at the first access; CloseServerConnection sets
                    // the field to null so the next access rebuilds it.
                    _lastResultDatabases = new LastResultDatabases(_project);
                }
                return _lastResultDatabases;
            }
        }
        internal async Task StartServerForProject(FogProProject project)
        {
            _project  = project;
            await StartProcess();
            // The client is connected only when the process started and its id was recorded.
            if (_serverHasStartet && ProcessId != 0)
            {
                if(! await StartClient())
                {
                    MessageBox.Show(Properties.Resources.VerbindungKonnteNichtGestartetWerden);
                }
            }
        }
        internal async Task Show()
        {
            // Returns quietly when the dock pane has not been created.
            _pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID) as ResultManagerViewModel;
            if (_pane == null)
                return;
            _pane.FogProProject = _project;
            _pane.Activate();
            if (ProcessId != 0)
            {
                try
                {
                    // GetProcessById throws when no process with that id runs, so a vanished or
                    // exited server both end in the catch block.
                    if (Process.GetProcessById(ProcessId).HasExited)
                    {
                        throw new Exception();
                    }

                    if (Client.CanOpenDb)
                    {
                        _pane.Client = Client;
                        _pane.LastResultDatabases = LastResultDatabases;
                        // Editing of the last databases is allowed only when the ArcGIS Pro
                        // project is not read-only.
                        _pane.LastResultDatabases.IsEditingEnabled = ! _pane.FogProProject.ArcGISProProject.ReadOnly;
                        await _pane.InitLastDatabases();
                    }
                    else
                    {
                        // When the server runs but cannot open databases, the connection and state
                        // are reset without a message and the pane stays active.
                        CloseServerConnection();
                        Client = null;
                        _serverHasStartet = false;
                        if (_tmpFile != null)
                            File.Delete(_tmpFile);
                        ProcessId = 0;
                    }
                }
                catch
                {
                    // Resets the server state, empties and hides the pane, and tells the user the
                    // result manager is not ready.
                    _serverHasStartet = false;
                    if (_tmpFile != null)
                        File.Delete(_tmpFile);

                    _pane.Client = null;
                    _pane.Enabled = false;
                    _pane.LastResultDatabases = null;
                    ProcessId = 0;
                    _pane.Hide();
                    ResultManagerViewModel.initLastDatasesHasRun = false;
                    MessageBox.Show(Properties.Resources.ErgebnismanagerNichtBereit);
                }
            }
        }

        internal void HidePane()
        {
            _pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID) as ResultManagerViewModel;
            _pane?.Hide(); 
        }

        internal void CloseServerConnection()
        {
            // The client connection is closed before Client is set to null further down.
            if (Client != null)
            {
                Client.CloseViewerSrvConnection();
            }
            _serverHasStartet = false;
            ProcessId = 0;
            if (_tmpFile != null)
                File.Delete(_tmpFile);

            // The pane is looked up again because _pane may never have been set in this session.
            _pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID) as ResultManagerViewModel;
            _pane?.Clear();

            _lastResultDatabases = null;
            Client = null;
        }

       
        internal async Task ShowCurve(string was, string name)
        {
            // Does nothing when no server is running or no client exists; otherwise it passes both
            // arguments to the client unchanged.
            if (!_serverHasStartet)
                return;

            if (Client != null)
                await Client.ShowCurve(was, name);
        }
    }
}
