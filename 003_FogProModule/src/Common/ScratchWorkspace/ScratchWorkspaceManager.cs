using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.IO.Logger;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace FogProModule.Common.ScratchWorkspace;

/// <summary>
/// Provides a static class to manage ScratchWorkspaces
/// </summary>
public static class ScratchWorkspaceManager
{
  /// <summary>
  /// Asynchronously retrieves the file path to a scratch geodatabase.
  /// </summary>
  /// <returns>A task representing the asynchronous operation. The task result contains the file path.</returns>
  public static async Task<string> GetScratchGDBPathAsync()
  {
    // The existence check happens before the geodatabase is created, so two callers working at the
    // same moment could pick the same name.
    var candidateName = GetUniqueName();

    // Assume there is no gdb clash
    var scratchGDBPath = Path.Combine(Path.GetTempPath(), candidateName + ".gdb");
    // Geodatabase creation runs on the QueuedTask thread, as the Pro SDK expects for calls of this
    // kind.
    await QueuedTask.Run(() =>
    {
      // Create a FileGeodatabase connectionPath by passing in the path to the folder
      // and the name of the file geodatabase.  
      FileGeodatabaseConnectionPath cp = new(new Uri(scratchGDBPath));
      // Create the new file geodatabase at the path
      SchemaBuilder.CreateGeodatabase(cp);
    });
    return scratchGDBPath;
  }

  /// <summary>
  /// Synchronous variant. It calls SchemaBuilder directly, so it must itself be called on the
  /// QueuedTask thread.
  /// </summary>
  public static string GetScratchGdbPath()
  {
    var uniqueSubstring = GetUniqueName();
    var scratchGdbPath = Path.Combine(Path.GetTempPath(), uniqueSubstring + ".gdb");

    // Create a FileGeodatabase connectionPath by passing in the path to the folder
    // and the name of the file geodatabase.  
    FileGeodatabaseConnectionPath cp = new(new Uri(scratchGdbPath));
    SchemaBuilder.CreateGeodatabase(cp);
    
    return scratchGdbPath;
  }

  private static string GetUniqueName()
  {
    var existingGeodatabases = GetExistingGeodatabases();

    string makeCaptionUnique(string caption)
    {
      var candidateName = caption;
      int n = 1;
      // Comparison is case-insensitive because the set was built with OrdinalIgnoreCase. Suffixes
      // count up from _1, for example scratch_20240101120000_1.
      while (existingGeodatabases.Contains(Path.Combine(Path.GetTempPath(), candidateName + ".gdb")))
      {
        candidateName = $"{caption}_{n}";
        n++;
      }

      return candidateName;
    }

    // The name has a resolution of one second, so calls within the same second depend on the
    // suffix loop to stay distinct.
    var initialName = "scratch_" + DateTime.Now.ToString("yyyyMMddHHmmss");
    return makeCaptionUnique(initialName);
  }

  private static HashSet<string> GetExistingGeodatabases()
  {
    string tempPath = Path.GetTempPath();
    HashSet<string>existingGeodatabases= new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    if (Directory.Exists(tempPath))
    {
      // Only top-level folders named *.gdb in the temp path are counted, which matches how the
      // candidate paths are built.
      var gdbDirectories = Directory.GetDirectories(tempPath, "*.gdb", SearchOption.TopDirectoryOnly);
      foreach (var gdbDirectory in gdbDirectories)
      {
        existingGeodatabases.Add(gdbDirectory);
      }
    }

    return existingGeodatabases;
  }

  /// <summary>
  /// A path that does not exist is ignored. Any failure during deletion is logged and swallowed
  /// rather than thrown.
  /// </summary>
  public static async Task DeleteScratchGDB(string gdbPath)
  {
    if (Directory.Exists(gdbPath))
    {
      await QueuedTask.Run(() =>
      {
        try
        {
          FileGeodatabaseConnectionPath cp = new(new Uri(gdbPath));
          SchemaBuilder.DeleteGeodatabase(cp);
        }
        catch (Exception e)
        {
          Log.Message(e);
          //Ignore as it is only scratch geodatabase.
        }
      });
    }
  }
}
