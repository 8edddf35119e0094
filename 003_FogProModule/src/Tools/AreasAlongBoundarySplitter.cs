/*
 * Splits polygonal Flaeche areas where they cross features of a boundary class (Modellgrenze2D or
 * GipsEinzugsflaeche, chosen in the constructor), then replaces each split area in the Extran
 * system with one Flaeche per resulting piece. ExecuteAsync opens a scratch file geodatabase first
 * and then runs InternalExecute on the queued task. There, boundary and area features are exported
 * or selected into scratch classes and unioned. The union rows are grouped per source area into
 * DividedSiteAreas, duplicate pieces are removed and small pieces are joined. New FlaecheDO
 * objects are then cloned from the originals, and the originals are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Proxies;
using FogProModule.SelectionTools;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools;

internal class AreasAlongBoundarySplitter
{

    private readonly ExtranSystem _extranSystem;

    protected readonly FogProModule.Project.FogProProject _project;
    protected string _scratchWorkspacePath;
    /// <summary>
    /// Null until InitScratchWorkspace has run; every export, selection and union step writes its
    /// temporary feature class into this geodatabase.
    /// </summary>
    protected ArcGIS.Core.Data.Geodatabase _scratchWorkspace;
    protected ArcGIS.Core.Data.Geodatabase _geodatabase;
    private readonly bool _useSelection;
    private readonly bool _onlySelectedAreaTypes;
    private string _boundaryFeatureClassName;
    private const string _areaFeatureClassName = "Flaeche";
    private readonly double _minArea;
    private string _progressMessage;
    private string _nameOfType;
    private readonly SelectAreaParameters _parameters;

    /// <summary>
    /// Initializes a new instance of the <see cref="AreasAlongBoundarySplitter"/> class.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <param name="splitWithModellgrenze">if set to <c>true</c> splitting will be done based on the modell boundary, else based on the álready computed catchments.</param>
    /// <param name="useSelection">if set to <c>true</c> only the selected polygons wil be splitted.</param>
    /// <param name="minArea">Polygons with an area smaller than this value will be merged with bigger polygons.</param>
    public AreasAlongBoundarySplitter(FogProModule.Project.FogProProject project, bool splitWithModellgrenze, bool useSelection, double minArea, SelectAreaParameters parameters)
    {
        _extranSystem = project.ExtranSystem;
        _project = project;
        _geodatabase = project.EsriGeodatabase;
        _minArea = minArea;
        _parameters = parameters;
        _useSelection = useSelection;
        // True when fewer than four area types are given, and only then does
        // GetAreaFeatureClassAsync add a Flaechentyp filter; with four or more entries every
        // polygonal area is exported.
        _onlySelectedAreaTypes = parameters.AreaTypesToAssign.Count < 4;
        // The boundary class name also steers InternalExecute: for GipsEinzugsflaeche the boundary
        // features are additionally limited by IsEinzugsflaeche = 1.
        _boundaryFeatureClassName = splitWithModellgrenze ? "Modellgrenze2D" : "GipsEinzugsflaeche";
        _progressMessage = splitWithModellgrenze
            ? Properties.Resources.EinzelflaechenAnModellgrenzenAufteilen
            : Properties.Resources.EinzelflaechenAnEinzugsflaechenAufteilen;
        // Only passed to SelectedFeatureClassProvider to pick the selected boundary features from
        // the map.
        _nameOfType = splitWithModellgrenze ? "Modellgrenze2DDO" : "GipsEinzugsflaecheDO";
    }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    public async System.Threading.Tasks.Task ExecuteAsync()
    {
        // The using declaration disposes the root progressor at the end of the method, which comes
        // after both awaits below have completed.
        using var mainProgressor = new RootProgressor(_progressMessage, false);

        // The scratch workspace must exist before InternalExecute, because every intermediate
        // feature class is created in it.
        await InitScratchWorkspace();

        // Run yields a task that wraps the async lambda's task: the first await returns that inner
        // task, and the second waits until InternalExecute has really finished, so its exceptions
        // surface here.
        await await QueuedTaskProxy.Run<System.Threading.Tasks.Task>(async () =>
        {
            await InternalExecute(mainProgressor);

        }, mainProgressor);
    }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    private async System.Threading.Tasks.Task InternalExecute(IFogProProgressor p)
    {
        var whereClauseEinzugsflaechen = "IsEinzugsflaeche = 1";
        // Matches the GetNextChild calls below: seven always happen (area export, union, analysis,
        // duplicates, joining, inserting, AfterExtranOperation), plus one for either the boundary
        // export or the selection. GipsEinzugsflaeche always takes one of those two, hence 8;
        // Modellgrenze2D only gains a step when a selection is used.
        int numSteps = _boundaryFeatureClassName == "GipsEinzugsflaeche" ? 8 : 7;

        if (_useSelection && _boundaryFeatureClassName != "GipsEinzugsflaeche")
            numSteps++;

        p.PrepareSimpleTaskSharing(numSteps);

        string additionalBoundaryWhere;
        string newFeatureClassName;

        // Without a selection, GipsEinzugsflaeche features are exported to scratch filtered by
        // IsEinzugsflaeche = 1; in every other case the geodatabase class is opened directly, and
        // any filter is left to the selection step.
        var boundaryFeatureClass = _boundaryFeatureClassName == "GipsEinzugsflaeche" && !_useSelection
            ? await GetBoundaryFeatureClassAsync(_geodatabase.OpenDataset<FeatureClass>(_boundaryFeatureClassName), p.GetNextChild(), whereClauseEinzugsflaechen)
            : _geodatabase.OpenDataset<FeatureClass>(_boundaryFeatureClassName);

        try
        {
            // With a selection on GipsEinzugsflaeche, the IsEinzugsflaeche filter is handed to the
            // selection provider instead; for Modellgrenze2D no extra filter is applied.
            additionalBoundaryWhere = _boundaryFeatureClassName == "GipsEinzugsflaeche" ? whereClauseEinzugsflaechen : null;

            // With _useSelection, only the selected boundary features are copied into a scratch
            // class; otherwise the class from above is used as it is.
            var filteredBoundaryFeatureClass = _useSelection
                ? await GetSelectedBoundaryFeatureClassAsync(boundaryFeatureClass, additionalBoundaryWhere, p.GetNextChild())
                : boundaryFeatureClass;

            try
            {
                var areaFeatureClass = _geodatabase.OpenDataset<FeatureClass>(_areaFeatureClassName);
                try
                {
                    var filteredAreaFeatureClass = await GetAreaFeatureClassAsync(areaFeatureClass, p.GetNextChild());
                    try
                    {
                        newFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
                        // The union output carries FID_ columns named after both inputs, which
                        // AnalyzeIntersectionsClass reads to tell which area and which boundary
                        // feature each piece came from.
                        var unionFeatureClass = await AnalysisOverlay.GetUnionAsync(filteredBoundaryFeatureClass, filteredAreaFeatureClass, _scratchWorkspace, newFeatureClassName, p.GetNextChild());
                        try
                        {
                            var siteAreasToBePartitioned = AnalyzeIntersectionsClass(unionFeatureClass, filteredBoundaryFeatureClass.GetName(), filteredAreaFeatureClass.GetName(), p.GetNextChild());
                            // With no pieces, the method returns before BeforeExtranOperation, so
                            // the Extran system is left untouched.
                            if (!siteAreasToBePartitioned.Any())
                                return;

                            // Duplicates are dropped before small pieces are joined, and
                            // RemoveAreasNotToBeSplitted filters the collection only afterwards;
                            // the entries left are the ones rewritten below.
                            RemoveDuplicatedParts(siteAreasToBePartitioned, p.GetNextChild());
                            JoinTooSmallParts(siteAreasToBePartitioned, p.GetNextChild());
                            siteAreasToBePartitioned.RemoveAreasNotToBeSplitted();

                            // Built from the scratch area class, because the union FID values are
                            // object IDs of that class, not the Id used by the Extran system.
                            var idByOid = GetIdByOid(filteredAreaFeatureClass);

                            using (new FogProCustomActionSuspend())
                            {
                                await _project.BeforeExtranOperation();

                                // Inserting runs before deleting: each new part is cloned from its
                                // original FlaecheDO, which is looked up by Id and so must still
                                // exist.
                                InsertFeaturesForGeometryParts(siteAreasToBePartitioned, idByOid, p.GetNextChild());
                                DeleteDividedAreas(siteAreasToBePartitioned, idByOid);

                                await _project.AfterExtranOperation(_progressMessage, p.GetNextChild());
                            }
                        }
                        finally
                        {
                            // Scratch and opened classes are disposed innermost first, in reverse
                            // order of creation, even when a step throws.
                            unionFeatureClass?.Dispose();
                        }
                    }
                    finally
                    {
                        filteredAreaFeatureClass?.Dispose();
                    }
                }
                finally
                {
                    areaFeatureClass?.Dispose();
                }

            }
            finally
            {
                filteredBoundaryFeatureClass?.Dispose();
            }

        }
        finally
        {
            boundaryFeatureClass?.Dispose();
        }
    }

    /// <summary>
    /// Groups the union pieces by the area object ID and the boundary object ID they came from; the
    /// progressor advances once per union row, including skipped rows.
    /// </summary>
    private DividedSiteAreas AnalyzeIntersectionsClass(FeatureClass intersectionsClass, string boundaryFeatureClassName, string areaFeatureClassName, IFogProProgressor p)
    {
        var dividedSiteAreas = new DividedSiteAreas();

        using (var cursor = intersectionsClass.Search())
        {
            var areaFeatureClassIdColumnName = "FID_" + areaFeatureClassName;
            var boundaryFeatureClassIdColumnName = "FID_" + boundaryFeatureClassName;

            p.PrepareOwnTask(intersectionsClass.GetCount());

            while (cursor.MoveNext())
            {
                p.Step();

                var id = Convert.ToInt32(cursor.Current[areaFeatureClassIdColumnName]); // The Id to which this partial polygon belongs

                // Rows with a negative area FID carry no area piece and are not collected.
                if (id >= 0)
                {
                    var catchmentOid = Convert.ToInt32(cursor.Current[boundaryFeatureClassIdColumnName]); // The Catchment (from Boundary fc) to which this partial polygon belongs
                    var feature = (Feature) cursor.Current;
                    var polygon = (Polygon) feature.GetShape();

                    dividedSiteAreas.AddPart(id, catchmentOid, polygon);
                }
            }
            return dividedSiteAreas;
        }
    }

    private void RemoveDuplicatedParts(DividedSiteAreas dividedSiteAreas, IFogProProgressor p)
    {
        p.PrepareOwnTask(dividedSiteAreas.Count());
        foreach (var dividedSiteArea in dividedSiteAreas)
        {
            dividedSiteArea.RemoveDuplicatedParts();
            p.Step();
        }
    }

    private void JoinTooSmallParts(DividedSiteAreas dividedSiteAreas, IFogProProgressor p)
    {
        // One joiner, configured with _minArea and the project's spatial reference, serves all
        // divided areas, with one progress step per area.
        TooSmallAreaJoiner joiner = new()
        {
            MinimalArea = _minArea,
            SpatialReference = _project.SpatialReference
        };

        p.PrepareOwnTask(dividedSiteAreas.Count());
        foreach (var dividedSiteArea in dividedSiteAreas)
        {
            joiner.JoinSmalls(dividedSiteArea);
            p.Step();
        }
    }

    /// <summary>
    /// Maps each divided area's scratch object ID to its Extran Id and deletes every FlaecheDO with
    /// one of those Ids in a single DeleteAll call; the set absorbs repeated Ids.
    /// </summary>
    private void DeleteDividedAreas(IEnumerable<DividedSiteArea> dividedSiteAreas, Dictionary<long, int> idByOid)
    {
        var ids = new HashSet<int>();
        foreach (var dividedSiteArea in dividedSiteAreas)
        {
            ids.Add(idByOid[dividedSiteArea.Oid]);
        }

        _extranSystem.DeleteAll<FlaecheDO>(f => ids.Contains(f.Id));
    }

    private void InsertFeaturesForGeometryParts(DividedSiteAreas dividedSiteAreas, Dictionary<long, int> idByOId, IFogProProgressor p)
    {
        // Progress is counted per part rather than per area, so the total is the sum of all
        // DevidedParts.
        var numParts = dividedSiteAreas.Sum(dividedSiteArea => dividedSiteArea.DevidedParts.Count);
        p.PrepareOwnTask(numParts);

        var geometryConverter = new NetTopoGeometryConverter2();

        foreach (var dividedSiteArea in dividedSiteAreas)
        {
            var siteAreaId = dividedSiteArea.Oid;
            var siteArea = (FlaecheDO) _extranSystem.GetById(idByOId[siteAreaId]);

            // Carries the postfix chosen for the previous part into the next name search, which
            // starts at that value and counts up while the name is taken. Example: for an area
            // named A with A_1 already present, the first part is named A_2.
            int partCounter = 1;
            foreach (var dividedPart in dividedSiteArea.DevidedParts)
            {
                p.Step();
                var polygon = dividedPart.Geometry;

                var multipolygon = geometryConverter.GetNetTopoMultiPolygonFromEsriPolygon(polygon);

                var newName = CreateNewName(siteArea.Name, startWithPostfix: partCounter, out partCounter);

                var dividedArea = siteArea.Clone<FlaecheDO>();

                dividedArea.Name = newName;
                dividedArea.IstPolygonalflaeche = true;
                dividedArea.Geometry = multipolygon;

                // Groesse is scaled by the share of the original area that this part covers; e.g.
                // Groesse 100, an original area of 500 and a part area of 200 give 40. With a null
                // or zero-area original geometry, Groesse stays as Clone left it.
                if (siteArea.Geometry != null)
                {
                    if (siteArea.Geometry.Area != 0)
                    {
                        // only change if Geometry is not empty!
                        dividedArea.Groesse = siteArea.Groesse * (multipolygon.Area / siteArea.Geometry.Area);
                    }
                }

                _extranSystem.Add(dividedArea);
            }
        }
    }

    /// <summary>
    /// Returns the first name prefix_n, with n counting up from startWithPostfix, that GetByName
    /// does not find, and reports that n through postfix; the loop ends only when a free name is
    /// found.
    /// </summary>
    private string CreateNewName(string prefix, int startWithPostfix, out int postfix)
    {
        var postfixValue = startWithPostfix;
        while (true)
        {
            var name = $"{prefix}_{postfixValue}";
            postfix = postfixValue;

            if (_extranSystem.GetByName<FlaecheDO>(name) == null)
                return name;

            postfixValue++;
        }
    }

    /// <summary>
    /// Returns a dictionary with key = oid and value = Id.
    /// </summary>
    /// <param name="table">The table.</param>
    private Dictionary<long, int> GetIdByOid(ArcGIS.Core.Data.Table table)
    {
        // Keys are object IDs of the scratch area class, matching the FID values collected from
        // the union; values are each row's Id field, and a repeated key keeps the last Id read.
        Dictionary<long, int> idByOid = new Dictionary<long, int>();

        using (var cursor = table.Search())
        {
            while (cursor.MoveNext())
            {
                var id = Convert.ToInt32(cursor.Current["Id"]);
                var oid = cursor.Current.GetObjectID();
                idByOid[oid] = id;
            }
            return idByOid;
        }
    }

    /// <summary>
    /// Resolves the scratch GDB path, then opens the geodatabase inside QueuedTask.Run, where
    /// ArcGIS Core data objects are created.
    /// </summary>
    private async System.Threading.Tasks.Task InitScratchWorkspace()
    {
        _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            _scratchWorkspace = new ArcGIS.Core.Data.Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
        });
    }

    private async System.Threading.Tasks.Task<FeatureClass> GetSelectedBoundaryFeatureClassAsync(FeatureClass completeSourceFeatureClass, string additionalWhere, IFogProProgressor p)
    {
        var selectedFCProvider = new SelectedFeatureClassProvider(_project.FogProMap, _nameOfType, _scratchWorkspace);

        return await selectedFCProvider.GetSelectedFeatureClassAsync(completeSourceFeatureClass, p, additionalWhere);
    }

    /// <summary>
    /// Exports only the boundary features matching whereClause into a new scratch class, so the
    /// later union sees just those features.
    /// </summary>
    private async System.Threading.Tasks.Task<FeatureClass> GetBoundaryFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p, string whereClause)
    {
        var newFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
        return await ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, newFeatureClassName, whereClause, p);
    }

    private async System.Threading.Tasks.Task<FeatureClass> GetAreaFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p)
    {
        // The enum values are cast to int to build the Flaechentyp list.
        var typesList = _parameters.AreaTypesToAssign.Cast<int>();

        // Only polygonal areas are exported; when _onlySelectedAreaTypes is set, the chosen types
        // are ANDed in as a Flaechentyp in (...) condition.
        var additionalWhere = "IstPolygonalflaeche = 1";
        if (_onlySelectedAreaTypes)
        {
            var selectedTypeString = "Flaechentyp in (" + QueryHelper.CreateCommaSeparatedList(typesList) + ")";
            additionalWhere = QueryHelper.And(additionalWhere, selectedTypeString);
        }

        var newFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
        return await ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, newFeatureClassName, additionalWhere, p);
    }
}
