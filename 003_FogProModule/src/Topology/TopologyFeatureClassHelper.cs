/*
 * Opens the named feature class from the main geodatabase. When the definition has a where clause,
 * only the matching features are exported into a new, freshly named feature class in the scratch
 * workspace, and that copy is returned instead. A null or empty clause returns the opened class
 * itself.
 */
using ArcGIS.Core.Data;
using System.Threading.Tasks;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ScratchWorkspace;

namespace FogProModule.Topology;

internal class TopologyFeatureClassHelper
{
    public static async Task<FeatureClass> GetFeatureClass(Geodatabase mainGeodatabase, Geodatabase scratchWorkspace, TopologyFeatureClassDefinition featureClassDefinition)
    {
        FeatureClass featureClass = mainGeodatabase.OpenDataset<FeatureClass>(featureClassDefinition.FeatureClassName);
        if (string.IsNullOrEmpty(featureClassDefinition.WhereClause))
        {
            return featureClass;
        }

        string newTableName = NewTableNameProvider.GetNewScratchFeatureClassName(scratchWorkspace);
        FeatureClass newFeatureClass = await ConversionToGeodatabase.ExportFeatures(featureClass, scratchWorkspace, newTableName, featureClassDefinition.WhereClause);
        // The opened source is released once the export exists, so the caller only owns what is
        // returned.
        featureClass.Dispose();
        return newFeatureClass;
    }
}
