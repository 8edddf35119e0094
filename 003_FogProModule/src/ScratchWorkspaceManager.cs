using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Framework.Threading.Tasks;

/// <summary>
/// Creates and deletes file geodatabases in the user's temp folder.
/// </summary>
public static class ScratchWorkspaceManager
{
    /// <summary>
    /// Erzeugt eine neue File Geodatabase für Scratch-Daten mit eindeutigem Namen.
    /// </summary>
    public static async Task<string> GetScratchGDBPathAsync()
    {
        // The name combines a timestamp with a random suffix, so calls within the same second still
        // produce distinct paths.
        string uniqueName = GetUniqueName();
        string scratchGDBPath = Path.Combine(Path.GetTempPath(), uniqueName + ".gdb");

        await QueuedTask.Run(() =>
        {
            // CreateGeodatabase must run on the queued worker thread, hence QueuedTask.Run.
            SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(scratchGDBPath)));
        });

        return scratchGDBPath;
    }

    /// <summary>
    /// Synchronous variant; the caller must already be on the queued worker thread.
    /// </summary>
    public static string GetScratchGdbPath()
    {
        string uniqueName = GetUniqueName();
        string scratchGDBPath = Path.Combine(Path.GetTempPath(), uniqueName + ".gdb");
        SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(scratchGDBPath)));

        return scratchGDBPath;
    }


    /// <summary>
    /// Generiert einen eindeutigen Namen für die Scratch-GDB.
    /// </summary>
    private static string GetUniqueName()
    {
        return "scratch_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Löscht die angegebene Scratch-GDB, falls sie existiert.
    /// </summary>
    public static async Task DeleteScratchGDB(string gdbPath)
    {
        // A missing path is a no-op, so deleting twice is harmless.
        if (Directory.Exists(gdbPath))
        {
            await QueuedTask.Run(() =>
            {
                try
                {
                    // Any delete failure, such as a locked file, leaves the folder in place
                    // without reporting it.
                    SchemaBuilder.DeleteGeodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbPath)));
                }
                catch (Exception)
                {
                    // Fehler (z. B. Datei gesperrt) werden ignoriert
                }
            });
        }
    }
}
