/*
 * Produces polygon group text as a list of strings from a directory path.
 */
using System.Collections.Generic;

namespace FogProModule.ModelGeneration
{
    public interface IPolygonExporter
    {
        List<string> AddPolygoGroupText(string directoryPath);
    }
}
