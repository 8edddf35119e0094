using System;
using System.IO;

namespace Evdania.IO.EvdaniaPaths
{
    /// <summary>The folders the programs write their own files to.</summary>
    public static class EvdaniaPath
    {
        /// <summary>Evdania in the user's local application data (the temp folder if there is none).</summary>
        public static string LocalDataFolder
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "Evdania");
            }
        }

        public static string LogFolder => Path.Combine(LocalDataFolder, "Log");
    }
}
