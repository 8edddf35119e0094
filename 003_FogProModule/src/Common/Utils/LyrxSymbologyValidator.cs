/*
 * Reads the first layer definition of a .lyrx file on the QueuedTask thread and inspects its
 * renderer. One method checks whether the renderer's symbols are of a given multilayer symbol
 * type; the other checks whether the renderer is driven by a given field. Only class-breaks and
 * unique-value renderers are examined; any other renderer, an empty path or a missing file gives
 * false. The first definition is cast to CIMFeatureLayer, so a file whose first layer is another
 * kind makes the returned task fail.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace FogProModule.Common.Utils;

internal class LyrxSymbologyValidator
{
    internal static Task<bool> SymbologySupportsType<T>(string lyrxFilePath) where T : CIMMultiLayerSymbol
    {
        return QueuedTask.Run(() =>
        {
            if (string.IsNullOrEmpty(lyrxFilePath))
            {
                return false;
            }

            if (!File.Exists(lyrxFilePath))
            {
                return false;
            }

            var layerDoc = new LayerDocument(lyrxFilePath);
            var cimLayerDoc = layerDoc.GetCIMLayerDocument();
            var layerDef = cimLayerDoc.LayerDefinitions[0];
            var featureLayer = (CIMFeatureLayer)layerDef;

            var renderer = featureLayer.Renderer;
            if (renderer is CIMClassBreaksRenderer classBreaksRenderer)
            {
                // When a default symbol is in use, a default of type T is enough on its own;
                // otherwise the individual breaks decide.
                if (classBreaksRenderer.UseDefaultSymbol)
                {
                    var symbol = classBreaksRenderer.DefaultSymbol?.Symbol;
                    if (symbol != null && symbol is T)
                    {
                        //default symbol is enough
                        return true;
                    }
                }

                // Breaks without a symbol pass here, so a renderer with zero breaks, or only
                // symbol-less breaks, returns true.
                return classBreaksRenderer.Breaks.All(classBreak =>
                {
                    var symbol = classBreak.Symbol?.Symbol;
                    return symbol is null || symbol is T;
                });
            }

            if (renderer is CIMUniqueValueRenderer uniqueValueRenderer)
            {
                if (uniqueValueRenderer.UseDefaultSymbol)
                {
                    var symbol = uniqueValueRenderer.DefaultSymbol?.Symbol;
                    if (symbol != null && symbol is T)
                    {
                        //default symbol is enough
                        return true;
                    }
                }

                // Unlike class breaks, a unique-value class with no symbol fails the check. Empty
                // groups and empty class lists pass, because All over an empty sequence is true.
                return uniqueValueRenderer.Groups.All(g =>
                {
                    return g.Classes.All(c =>
                    {
                        var symbol = c.Symbol?.Symbol;
                        return symbol != null && symbol is T;
                    });
                });
            }

            return false;
        });
    }
    
    internal static Task<bool> SymbologyUsesField(string lyrxFilePath, string field)
    {
        return QueuedTask.Run(() =>
        {
            if (string.IsNullOrEmpty(lyrxFilePath))
            {
                return false;
            }

            if (!File.Exists(lyrxFilePath))
            {
                return false;
            }

            var layerDoc = new LayerDocument(lyrxFilePath);
            var cimLayerDoc = layerDoc.GetCIMLayerDocument();
            var layerDef = cimLayerDoc.LayerDefinitions[0];
            var featureLayer = (CIMFeatureLayer)layerDef;

            var renderer = featureLayer.Renderer;
            if (renderer is CIMClassBreaksRenderer classBreaksRenderer)
            {
                // A class-breaks renderer has a single field, and it is compared with ==, so the
                // match is case-sensitive.
                return classBreaksRenderer.Field == field;
            }

            if (renderer is CIMUniqueValueRenderer uniqueValueRenderer)
            {
                // A unique-value renderer can use several fields; any one that exactly equals
                // field counts as a match.
                return uniqueValueRenderer.Fields.Contains(field);
            }

            return false;
        });
    }
}
