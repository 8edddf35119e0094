/*
 * Builds the path of a query definition file under the installation folder's
 * ResultManager/ExtranResultQueryDefinitions directory and returns a task that reads its whole
 * text.
 */
using FogProModule.Common;
using System.IO;
using System.Threading.Tasks;

namespace FogProModule.ResultManager.ExtranResultQueryDefinitions
{
    internal class ResultQueryDefinitionManager
    {

        internal static Task<string> GetQuery(string queryName)
        {
            var absolutePath = Path.Combine(AssemblyHelper.InstallationPath, "ResultManager", "ExtranResultQueryDefinitions", queryName);

            return File.ReadAllTextAsync(absolutePath);
        }

    }
}
