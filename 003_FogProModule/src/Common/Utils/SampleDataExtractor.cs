/*
 * Unpacks the bundled sample-data zip archives from the add-in's install folder into a versioned
 * folder under the user's Documents. Extract copies only when that folder is missing, unless
 * update is true; then the user is asked first, and the folder is deleted and extracted again.
 * Message boxes appear only in the update case, but failures are logged either way.
 */
using System;
using System.IO;
using System.IO.Compression;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Properties;
using Evdania.IO;

namespace FogProModule.Common.Utils;

public class SampleDataExtractor
{
    public static readonly string[] SampleDataArchives = { "FOG-Mustermodell.zip", "HE-Mustermodell.zip" };
    private static Version Version => AssemblyHelper.Version;

    /// <summary>
    /// An assembly version of 3.2.x gives "FOG Pro 3.2", so each major.minor release gets its own
    /// folder.
    /// </summary>
    private static string ProductDirectory => $"FOG Pro {Version.Major}.{Version.Minor}";
    
    /// <summary>
    /// The archives ship beside the add-in's assembly.
    /// </summary>
    public static string InstallPath => AssemblyHelper.InstallationPath;
    
    public static string DestinationPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        ProductDirectory);
    
    /// <summary>
    /// Only the folder's presence is checked, not its contents.
    /// </summary>
    public static bool Exists => Directory.Exists(DestinationPath);

    public static void Extract(bool update = false)
    {
        // Runs before the path properties below read their values from AssemblyHelper.
        AssemblyHelper.Initialize();

        if (!Exists)
        {
            try
            {
                ExtractInner();

                if (update)
                {
                    MessageBox.Show(Resources.BeispieldatenKopiert, Resources.Information);
                }
            }
            catch (Exception ex)
            {
                if (update)
                {
                    MessageBox.Show(ex.Message, Resources.Fehler);
                }

                Logger.Log.Message(ex);
            }

            return;
        }

        if (!update)
        {
            return;
        }

        // ask user for overwrite
        var button = MessageBox.Show(null, Resources.OverwriteExisting, Resources.Frage,
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
        if (button is not System.Windows.MessageBoxResult.Yes)
        {
            // no
            return;
        }

        try
        {
            // The whole existing folder is removed first because ZipFile.ExtractToDirectory throws
            // when a target file already exists.
            Directory.Delete(DestinationPath, true);
            ExtractInner();
            MessageBox.Show(Resources.BeispieldatenKopiert, Resources.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources.Fehler);
            Logger.Log.Message(ex);
        }
    }

    private static void ExtractInner()
    {
        foreach (var archive in SampleDataArchives)
        {
            var path = Path.Combine(InstallPath, archive);
            // Archives missing from the install folder are skipped silently. If none exist, no
            // folder is created and Exists stays false.
            if (File.Exists(path))
            {
                ZipFile.ExtractToDirectory(path, DestinationPath);
            }
        }
    }
}
