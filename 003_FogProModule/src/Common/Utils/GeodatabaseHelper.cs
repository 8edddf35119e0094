/*
 * Checks whether a geodatabase holds a table or feature class whose name equals the given name
 * exactly, using case-sensitive ==. The fetched definitions are disposed afterwards. Any exception
 * is reported as false.
 */
using System.Linq;
using ArcGIS.Core.Data;

namespace FogProModule.Common.Utils;

internal static class GeodatabaseHelper
{
    public static bool TableExists(Geodatabase geodatabase, string tableName)
    {
        try
        {
            var tableDefs = geodatabase.GetDefinitions<TableDefinition>();
            var fcDefs = geodatabase.GetDefinitions<FeatureClassDefinition>();

            var exists = tableDefs.Any(t => t.GetName() == tableName) || fcDefs.Any(t => t.GetName() == tableName);

            foreach (var tableDef in tableDefs)
            {
                tableDef.Dispose();
            }

            foreach (var fcDef in fcDefs)
            {
                fcDef.Dispose();
            }

            return exists;
        }
        catch
        {
            return false;
        }
    }
}
