/*
 * Builds full paths to the German or English help and documentation files by appending a file name
 * to an installation directory read from the local machine registry. The registry lookup is keyed
 * by the program name and by the running assembly's major.minor version, so each installed version
 * resolves its own directory.
 */
using System;
using System.Linq;
using FogProModule.Common;
using Evdania.IO;
using Microsoft.Win32;
using Log = Evdania.IO.Logger.Log;

#nullable enable

namespace FogProModule.Project
{
    class InstallationPath
    {
        private const string RegEvdaniaGmbH = @"SOFTWARE\Evdania GmbH";
        private const string RegDirectory = "Directory";
        private const string RegProgramName = "FOG Pro";
        private const string HelpFileDeName = "fogprohilfe.de.chm";
        private const string HelpFileEnName = "fogprohilfe.en.chm";
        private const string DocumentationFileDeName = "FOGPRO_Documentation.de.pdf";
        private const string DocumentationFileEnName = "FOGPRO_Documentation.en.pdf";

        /// <summary>
        /// ermittelt den kompletten Pfadnamen der Hilfedatei 
        /// </summary>
        /// <param name="lang">"de" oder "en"</param>
        /// <returns>Installationspfad und Dateiname der HilfeDatei</returns>
        public static string GetHelpFilePath(string lang = "de")
        {
            string directoryPath = GetInstallationPath();
            // Any value other than "de" selects the English file, so an unknown language code
            // falls back to English instead of failing.
            string fileName = lang == "de" ? HelpFileDeName : HelpFileEnName;
            // Plain concatenation adds no separator, so the stored directory must end with one for
            // the result to be a valid path.
            return directoryPath + fileName;
        }

        /// <summary>
        /// ermittelt den kompletten Pfadnamen der Dokumentationsdatei 
        /// </summary>
        /// <param name="lang">"de" oder "en"</param>
        /// <returns>Installationspfad und Dateiname der Dokumentationsdatei</returns>
        public static string GetDocumentationFilePath(string lang = "de")
        {
            string directoryPath = GetInstallationPath();
            string fileName = lang == "de" ? DocumentationFileDeName : DocumentationFileEnName;
            return directoryPath + fileName;
        }

        public static string GetInstallationPath()
        {
            // Stays empty when the program key or version key is absent or when any registry
            // access throws; callers then get a bare file name.
            string strPath = "";

            var version = AssemblyHelper.Version;
            var strVersion = $"{version.Major}.{version.Minor}";

            try
            {
                if (Registry
                    .LocalMachine.OpenSubKey(RegEvdaniaGmbH)
                    .GetSubKeyNames().Contains(RegProgramName))
                {
                    RegistryKey rkEvdaniaGmbH =
                        Registry.LocalMachine.OpenSubKey($@"{RegEvdaniaGmbH}\{RegProgramName}\{strVersion}");
                    if (rkEvdaniaGmbH != null)
                    {
                        strPath = rkEvdaniaGmbH.GetValue(RegDirectory) as string; //Pfad aus Registry lesen
                        rkEvdaniaGmbH.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(ex);
            }

            return strPath;
        }
    }
}
