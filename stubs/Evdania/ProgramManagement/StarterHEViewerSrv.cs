// Stand-in for the maker's starter of the result viewer server HE-ViewerSrv: starts the replacement server (stubs/HeViewerSrv) named by FOGPRO_VIEWERSRV.
using System;
using System.Diagnostics;
using System.IO;
using Evdania.IO.Logger;

namespace Evdania.ProgramManagement
{
    /// <summary>
    /// Starts the result viewer server. The environment variable FOGPRO_VIEWERSRV names the server
    /// program: its executable, or its .dll, which is then started with "dotnet". The process
    /// started is the server itself, so <see cref="ProcessId"/> is the server's process id.
    /// </summary>
    public class StarterHEViewerSrv
    {
        public const string UmgebungsVariable = "FOGPRO_VIEWERSRV";

        /// <summary>The id of the started server process; 0 before a successful start.</summary>
        public int ProcessId { get; private set; }

        /// <summary>The server program named by the environment variable, or null.</summary>
        public static string ProgrammPfad => Environment.GetEnvironmentVariable(UmgebungsVariable);

        /// <summary>True if the environment variable names an existing file.</summary>
        public bool CheckStartable()
        {
            string pfad = ProgrammPfad;
            return !string.IsNullOrWhiteSpace(pfad) && File.Exists(pfad);
        }

        /// <summary>
        /// Starts the server with the given command line arguments; false (and a log entry) if it
        /// could not be started.
        /// </summary>
        public bool StartWithArguments(string arguments)
        {
            if (!CheckStartable())
            {
                Log.Message($"HE-ViewerSrv: {UmgebungsVariable} nennt kein vorhandenes Programm ('{ProgrammPfad}').");
                return false;
            }

            string pfad = ProgrammPfad;
            var startInfo = new ProcessStartInfo { UseShellExecute = false };
            if (string.Equals(Path.GetExtension(pfad), ".dll", StringComparison.OrdinalIgnoreCase))
            {
                startInfo.FileName = "dotnet";
                startInfo.Arguments = $"\"{pfad}\" {arguments}";
            }
            else
            {
                startInfo.FileName = pfad;
                startInfo.Arguments = arguments;
            }

            try
            {
                using Process process = Process.Start(startInfo);
                if (process == null)
                {
                    return false;
                }
                ProcessId = process.Id;
                return true;
            }
            catch (Exception ex)
            {
                Log.Message(ex);
                return false;
            }
        }
    }
}
