/*
 * Copies the features currently selected on a map layer into a new feature class in a scratch
 * geodatabase, optionally narrowed further by an extra SQL condition. GetSelectedFeatureClassAsync
 * builds an object-ID IN-list where clause from the layer selection and combines it with the extra
 * condition. It then picks a fresh scratch name and hands everything to the feature export. An
 * empty selection throws before anything is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using Evdania.RasterAnalysis;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using Geodatabase = ArcGIS.Core.Data.Geodatabase;


namespace FogProModule.Tools;

internal class SelectedFeatureClassProvider
{
    private readonly FogProMap _map;
    private readonly Geodatabase _scratchWorkspace;
    private readonly string _className;

    public SelectedFeatureClassProvider(FogProMap map, string className, Geodatabase scratchWorkspace)
    {
        _map = map;
        _className = className;
        _scratchWorkspace = scratchWorkspace;
    }


    public async Task<FeatureClass> GetSelectedFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p,
                                                                 string additionalWhereClause = null)
    {
        string whereClause = GetSelectionWhereClause(completeSourceFeatureClass);

        if (!string.IsNullOrEmpty(additionalWhereClause))
        {
            // Both parts are wrapped in parentheses so that an OR inside either one cannot bind
            // across the AND; for example, a selection clause S and an extra clause "A=1 OR B=2"
            // become "(S) AND (A=1 OR B=2)".
            whereClause = "(" + whereClause + ") AND (" + additionalWhereClause + ")";
        }

        string scratchName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace, null);

        return await ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, scratchName, whereClause, p);
    }


    private string GetSelectionWhereClause(FeatureClass completeSourceFeatureClass)
    {
        IReadOnlyList<long> oids = GetSelectedOids();
        if (!oids.Any())
        {
            throw new System.Exception("Empty selection not allowed");
        }

        return QueryHelper.CreateOidInListQuery(completeSourceFeatureClass, oids);
    }

    private IReadOnlyList<long> GetSelectedOids()
    {
        // The layer is looked up by class name on the current project's map, so the selection
        // comes from whichever layer in that map shows _className.
        var basicFeatureLayer = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName(_className);

        return basicFeatureLayer.GetSelection().GetObjectIDs();
    }
}
