/*
 * Picks a scratch table name: the first letter A to Z that has no table in the geodatabase and
 * differs from toAvoid, otherwise a new GUID string. Example: with A taken and B avoided, the
 * result is C.
 */
using System;
using ArcGIS.Core.Data;
using FogProModule.Common.Utils;

namespace FogProModule.Common.ScratchWorkspace;

internal static class NewTableNameProvider
{
  public static string GetNewScratchFeatureClassName(Geodatabase geodatabase, string toAvoid = null)
  {
    for (char c = 'A'; c <= 'Z'; ++c)
    {
      var result = new string(c, 1);
      if (!TableExists(geodatabase, result))
      {
        if (toAvoid == null || result != toAvoid)
        {
          return result;
        }
      }
    }

    return Guid.NewGuid().ToString();
  }

  private static bool TableExists(Geodatabase geodatabase, string tableName)
  {
    return GeodatabaseHelper.TableExists(geodatabase, tableName);
  }
}
