// Stand-in for the maker's update hub (update check against the maker's server): it finds no update and says so.
using System;
using Evdania.IO.Logger;

namespace Evdania.ProgramManagement
{
    /// <summary>The answers of an update search.</summary>
    public enum EvdaniaHub_SearchUpdateCliExitCodes
    {
        KeinUpdateGefunden = 0
    }

    /// <summary>
    /// Looks for updates of a program. The maker's update server is not reachable from this
    /// build, so no update is ever found.
    /// </summary>
    public class EvdaniaHub
    {
        /// <summary>The program name as the update search takes it.</summary>
        public string Programm { get; set; }

        public Version Version { get; set; }

        public EvdaniaHub_SearchUpdateCliExitCodes CheckForUpdates(bool interaktiv, bool manuell)
        {
            Log.Message($"Updatesuche für {Programm} {Version}: kein Update gefunden.");
            return EvdaniaHub_SearchUpdateCliExitCodes.KeinUpdateGefunden;
        }

        /// <summary>The text for the user about an answer, or null if there is nothing to say.</summary>
        public string Message(EvdaniaHub_SearchUpdateCliExitCodes exitCode)
        {
            switch (exitCode)
            {
                case EvdaniaHub_SearchUpdateCliExitCodes.KeinUpdateGefunden:
                    return $"Kein Update für {Programm} {Version} gefunden.";
                default:
                    return null;
            }
        }
    }
}
