/*
 * Decides whether a table name may be used, ignoring case. The four listed gips tables pass, any
 * other name starting with gips or isy is rejected, and every remaining name passes.
 */
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.Common.GIPS;

internal static class TableRestrictions
{
  private static readonly HashSet<string> _supportedGipsTableNames = new()
  {
    "gipseinzugsflaeche",
    "gipsrechenlauf",
    "gipslaengsschnitt",
    "gipslaengsschnittteil"
  };

  public static bool IsValidTable(string tableName)
  {
    tableName = tableName.ToLower();
    if (_supportedGipsTableNames.Contains(tableName))
    {
      return true;
    }
    if (tableName.StartsWith("gips"))
    {
      return false;
    }
    if (tableName.StartsWith("isy"))
    {
      return false;
    }

    return true;
  }
}
