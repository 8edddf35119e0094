/*
 * Zips the essential parts of a project folder into a .bak archive next to the folder, named after
 * the old version. Those parts are the geodatabase with the project's name, the model geodatabase,
 * the project file and the settings file. They are first copied to a fresh temporary directory, so
 * only these items end up in the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using FogProModule.Common;

namespace FogProModule.Project
{
    internal class ProjectBackupStrategy
    {
        private const string BackupFileExtension = ".bak";

        public void CreateProjectBackup(string parentDirectory, string projectName, Version oldVersion)
        {
            var projectDirectoryPath = Path.Combine(parentDirectory, projectName);
            // Example: a project named Net at version 3.2 gives Net_32.bak, because Major and
            // Minor are joined without a separator.
            var backupFileBasePath = Path.Combine(parentDirectory, $"{projectName}_{oldVersion.Major}{oldVersion.Minor}");
            string backupFilePath = backupFileBasePath + BackupFileExtension;
            int backupNumber = 2;
            // If Net_32.bak exists, Net_32_2.bak is tried, then _3 and so on until a free name is
            // found, so existing backups are never overwritten.
            while (File.Exists(backupFilePath))
            {
                backupFilePath = $"{backupFileBasePath}_{backupNumber++}{BackupFileExtension}";
            }
            var temporaryDirectoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(temporaryDirectoryPath);
            CopyEssentialProjectContent(projectName, projectDirectoryPath, temporaryDirectoryPath);
            ZipFile.CreateFromDirectory(temporaryDirectoryPath, backupFilePath);
            // The temporary copy is deleted only after the archive is written; an exception in an
            // earlier step leaves it in the temp folder.
            Directory.Delete(temporaryDirectoryPath, true);
        }

        private void CopyEssentialProjectContent(string projectName, string projectDirectory, string temporaryDirectoryPath)
        {
            var oDirectoryInfo = new DirectoryInfo(projectDirectory);
            foreach (var subDirectoryInfo in oDirectoryInfo.GetDirectories())
            {
                if (subDirectoryInfo.Name == projectName + ".gdb" ||
                    subDirectoryInfo.Name == "Model.gdb")
                {
                    // gis database and model database
                    var databaseCopyTargetDirectory = Path.Combine(temporaryDirectoryPath, subDirectoryInfo.Name);
                    FileSystemHelper.CopyDirectory(subDirectoryInfo.FullName, databaseCopyTargetDirectory, true);
                }
            }
            foreach (var oFileInfo in oDirectoryInfo.GetFiles())
            {
                if (oFileInfo.Name == projectName + ".aprx" ||              // gis project file
                    oFileInfo.Name == "FogProSettings.xml")                 // fogpro project file
                {
                    var projectCopyTargetFilePath = Path.Combine(temporaryDirectoryPath, oFileInfo.Name);
                    oFileInfo.CopyTo(projectCopyTargetFilePath);
                } 
            }
        }
    }
}
