/*
 * Maps each OAK scenario to a file-name prefix and builds time-step raster names from it. For
 * example, time step 0 is 5 minutes, so the name is "OAK_SEL_UV_05.tif"; the D2 format pads to at
 * least two digits. GetScenarios lists only scenarios whose time-step files are all present, and
 * GetFilesForScenario throws at the first missing one. TryGetSumFileForScenario looks for the
 * optional hourly sum raster.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FogProModule.GALMEVIKTools
{
    /// <summary>
    /// Stellt ein Verzeichnis mit OAK-Rasterdaten dar.
    /// </summary>
    class OakRasterDirectory
    {
        const string OAK_AUS_UV = "OAK_AUS_UV";
        const string OAK_AUS_V = "OAK_AUS_V";
        const string OAK_EXT_V = "OAK_EXT_V";
        const string OAK_SEL_V = "OAK_SEL_V";
        const string OAK_SEL_UV = "OAK_SEL_UV";

        /// <summary>
        /// Step length in minutes: time step i covers (i + 1) * 5 minutes.
        /// </summary>
        const int Interval = 5;


        private static readonly Dictionary<EOakScenario, string> PrefixByScenario =
            new Dictionary<EOakScenario, string>
            {
                {EOakScenario.UnverschlaemmtSelten, OAK_SEL_UV},
                {EOakScenario.UnverschlaemmtAussergewoehnlich, OAK_AUS_UV},
                {EOakScenario.VerschlaemmtSelten, OAK_SEL_V},
                {EOakScenario.VerschlaemmtAussergewoehnlich, OAK_AUS_V},
                {EOakScenario.VerschlaemmtExtrem, OAK_EXT_V},
            };

        private readonly string _directoryPath;

        /// <summary>
        /// Initialisiert die Instanz von OakRasterDirectory.
        /// </summary>
        /// <param name="directoryPath">Das Verzeichnis, das die Rasterdaten enthält.</param>
        public OakRasterDirectory(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        /// <summary>
        /// Ermittelt die verfügbaren Szenarien anhand der Dateinamen im Verzeichnis.
        /// </summary>
        public List<EOakScenario> GetScenarios()
        {
            List<EOakScenario> scenarios = new List<EOakScenario>();

            // A null or missing directory gives an empty list instead of an exception.
            if (_directoryPath == null || !Directory.Exists(_directoryPath))
            {
                return scenarios;
            }

            // Extension and names are compared in upper case, so files named .tif and .TIF both
            // count.
            HashSet<string> filesInDirectory = Directory
                .GetFiles(_directoryPath)
                .Where(f => Path.GetExtension(f).ToLower() == ".tif")
                .Select(f => new FileInfo(f).Name)
                .Select(f => f.ToUpper())
                .ToHashSet();

            

            // One missing time step leaves the whole scenario out; the check stops at the first
            // gap.
            foreach (KeyValuePair<EOakScenario, string> item in PrefixByScenario)
            {
                bool isComplete = true;
                var scenarioPrefix = item.Value;
                for (int iTimestep = 0; iTimestep < GalmevikConstants.NUMBER_OF_TIMESTEPS; iTimestep++)
                {
                    int timeStepMinutes = (iTimestep + 1) * Interval;
                    string fileName = $"{scenarioPrefix}_{timeStepMinutes:D2}.TIF";
                    if (!filesInDirectory.Contains(fileName))
                    {
                        isComplete = false;
                        break;
                    }
                }

                if (isComplete)
                {
                    scenarios.Add(item.Key);
                }
            }

            return scenarios;
        }

        public List<string> GetFilesForScenario(EOakScenario scenario)
        {
            List<string> filenames = new List<string>();
            var scenarioPrefix = PrefixByScenario[scenario];
            for (var iTimestep = 0; iTimestep < GalmevikConstants.NUMBER_OF_TIMESTEPS; iTimestep++)
            {
                int timeStepMinutes = (iTimestep + 1) * Interval;
                // The same name format is used by GetRasterFileName, which builds the name without
                // checking that the file exists.
                string filename = $"{scenarioPrefix}_{timeStepMinutes:D2}.tif";
                if (!File.Exists(Path.Combine(_directoryPath, filename)))
                {
                    throw new FileNotFoundException("Datei " + filename + " konnte nicht gefunden werden.");
                }

                filenames.Add(filename);
            }

            return filenames;
        }

        public static string GetRasterFileName(EOakScenario scenario, int iTimestep)
        {
            string scenarioPrefix = PrefixByScenario[scenario];
            var timeStepMinutes = (iTimestep + 1) * Interval;
            return $"{scenarioPrefix}_{timeStepMinutes:D2}.tif";
        }

        public static string GetPrefix(EOakScenario scenario)
        {
            return PrefixByScenario[scenario];
        }

        public bool TryGetSumFileForScenario(EOakScenario scenario, out string filename)
        {
            string scenarioPrefix = PrefixByScenario[scenario];
            // Returns the bare file name, not a full path; callers combine it with the input
            // directory, and it is set even when the method returns false.
            filename = scenarioPrefix + "_1HSUM.tif";
            return File.Exists(Path.Combine(_directoryPath, filename));
        }
    }
}
