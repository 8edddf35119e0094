/*
 * Hands down the sewer section (Haltung) and rainwater treatment (Regenwasserbehandlung)
 * assignments from catchment areas to the individual areas they overlap. Each individual area
 * inherits from the catchment with which it shares the largest overlap, measured by intersection
 * area for polygonal areas and by a scaled size for virtual areas that have a centroid point. All
 * geometry work runs in a scratch file geodatabase, so InitScratchWorkspace must complete before
 * any helper that uses _scratchWorkspace. The results are written through the Extran system,
 * bracketed by the project's BeforeExtranOperation and AfterExtranOperation calls.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using GeoprocessingMethods = FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using FogProModule.VirtualAreas;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Tools;

internal class EinzugsflaechenZuordnungVererbenTool
{
    /// <summary>
    /// Object model of the current project, taken once in the constructor; Vererben loads and
    /// changes areas through it.
    /// </summary>
    private ExtranSystem _extranSystem = null!;

    /// <summary>
    /// Stays null until InitScratchWorkspace has run; every helper that creates scratch feature
    /// classes dereferences it with the null-forgiving operator.
    /// </summary>
    protected Geodatabase? _scratchWorkspace;
    private string? _scratchWorkspacePath;

    /// <summary>
    /// When true, only the catchments selected in the map layer are used as sources, and an empty
    /// selection aborts the run with an exception.
    /// </summary>
    public bool NurAusgewaehlteEinzugsflaechen { get; internal set; }

    /// <summary>
    /// When false, an area keeps any Haltung or Regenwasserbehandlung reference it already has, and
    /// only empty references are filled.
    /// </summary>
    public bool BestehendeZuordnungenUeberschreiben { get; internal set; }

    public EinzugsflaechenZuordnungVererbenTool()
    {
        _extranSystem = ProjectRepository.Instance.CurrentProject.ExtranSystem;
    }

    public async Task ExecuteAsync()
    {
        RootProgressor mainProgressor = new RootProgressor(Properties.Resources.ZuordnungVererben, simple: false);
        try
        {
            // QueuedTaskProxy.Run<Task> yields a Task<Task>, so the double await waits for the
            // async body itself to finish and lets its exceptions reach the caller.
            await await QueuedTaskProxy.Run<Task>(async () => await ExecuteInnerAsync(mainProgressor), mainProgressor);
        }
        finally
        {
            // Disposed in finally so the progress display closes even when the run throws.
            mainProgressor?.Dispose();
        }
    }

    private async Task ExecuteInnerAsync(IFogProProgressor p)
    {
        FeatureLayer? layerEinzugsflaechen = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName(nameof(GipsEinzugsflaecheDO));
        if (layerEinzugsflaechen == null)
        {
            // Without a catchment layer in the map there is nothing to inherit from, and the tool
            // ends silently.
            return;
        }

        // Must precede the first scratch export, because the helpers below write into
        // _scratchWorkspace.
        await InitScratchWorkspace();

        using FeatureClass fcModellierungsflaechen = ProjectRepository.Instance.CurrentProject.EsriGeodatabase.OpenDataset<FeatureClass>(nameof(GipsEinzugsflaecheDO)[..^2]);
        using FeatureClass fcEinzelflaechenAll = ProjectRepository.Instance.CurrentProject.EsriGeodatabase.OpenDataset<FeatureClass>(nameof(FlaecheDO)[..^2]);

        // Progress budget: six fixed steps (catchment export, copy, intersection, overlap
        // collection, inheritance, after-operation), plus two for the virtual-area intersection
        // and overlap pass, plus one for exporting only the polygonal areas. For example, with
        // both kinds of virtual areas present, steps = 6 + 2 + 1 = 9.
        long countFiktivWithCentroid = fcEinzelflaechenAll.GetCount(VirtualAreaHelper.GetFilterForVirtualAreasWithCentroid());
        long countFiktiv = fcEinzelflaechenAll.GetCount(new QueryFilter() { WhereClause = "IstPolygonalflaeche <> 1" });
        int steps = 6;
        if (countFiktivWithCentroid > 0)
            steps += 2;
        if (countFiktiv > 0)
            steps++;
        p.PrepareSimpleTaskSharing(steps);
        // Only catchment areas flagged as Einzugsflaeche count; the filtered full set is used
        // later as the pool of competing catchments.
        string whereClause = $"IsEinzugsflaeche = 1";
        using FeatureClass fcEinzugsflaechen = await GetFilteredFeatureClassAsync(fcModellierungsflaechen, p.GetNextChild(), whereClause);

        using FeatureClass fcEinzugsflaechenSelektion = CreateFeatureClass(fcModellierungsflaechen);
        QueryFilter filter = new QueryFilter()
        {
            WhereClause = whereClause
        };
        if (NurAusgewaehlteEinzugsflaechen)
        {
            var einzugsflaechenAusgewaehlt = layerEinzugsflaechen.GetSelection().GetObjectIDs();
            // A null or empty selection means there would be no source catchments at all, so the
            // run stops before any geoprocessing.
            if (einzugsflaechenAusgewaehlt == null || !einzugsflaechenAusgewaehlt.Any())
            {
                throw new InvalidOperationException(Properties.Resources.FlaechenErzeugenAuswahlMindestensEineEinzugsflaeche);
            }
            filter.ObjectIDs = einzugsflaechenAusgewaehlt;
        }

        // The returned IDs mark the catchments that may pass their assignment on; the copied class
        // holds only these as intersection seeds.
        HashSet<int> einzugsflaechenIds = CopyEinzugsflaechen(fcModellierungsflaechen, fcEinzugsflaechenSelektion, filter, p.GetNextChild());

        using FeatureClass fcEinzelflaechen = countFiktiv == 0
            ? fcEinzelflaechenAll
            : await GetFilteredFeatureClassAsync(fcEinzelflaechenAll, p.GetNextChild(), "IstPolygonalflaeche = 1");

        using FeatureClass intersection = await GetIntersection(fcEinzelflaechen, fcEinzugsflaechenSelektion, fcEinzugsflaechen, p.GetNextChild());
        // Maps each area Id to every catchment it overlaps, with the overlap area.
        var dictionary = GetOverlapResults(intersection, fiktiv: false, p.GetNextChild());

        if (countFiktivWithCentroid > 0)
        {
            using FeatureClass fcFiktivflaechen = VirtualAreaHelper.CreatePointFeatureClassForVirtualAreas(fcEinzelflaechenAll, _scratchWorkspace!);
            using FeatureClass fiktivIntersection = await GetIntersection(fcFiktivflaechen, fcEinzugsflaechenSelektion, fcEinzugsflaechen, p.GetNextChild());
            // Virtual areas contribute point overlaps whose size comes from the Groesse field
            // instead of geometry.
            var dictionaryFiktiv = GetOverlapResults(fiktivIntersection, fiktiv: true, p.GetNextChild());
            MergeSecondIntoFirst(dictionary, dictionaryFiktiv);
        }

        // The Extran operation bracket must enclose Vererben, and AfterExtranOperation receives
        // its own progress step.
        await ProjectRepository.Instance.CurrentProject.BeforeExtranOperation();
        Vererben(dictionary, einzugsflaechenIds, p.GetNextChild());
        await ProjectRepository.Instance.CurrentProject.AfterExtranOperation(Properties.Resources.ZuordnungVererben, p.GetNextChild());
    }

    /// <summary>
    /// First keeps only areas that touch a seed catchment, then collects all catchments touching
    /// those areas, so that an area's overlap with unselected catchments is also measured. The
    /// final intersection pairs each relevant area with each of these catchments and keeps the
    /// attributes of both.
    /// </summary>
    private async Task<FeatureClass> GetIntersection(FeatureClass fcEinzelflaechen, FeatureClass fcEinzugsflaechenSelektion, FeatureClass fcEinzugsflaechenAll, IFogProProgressor p)
    {
        p.PrepareSimpleTaskSharing(3);
        string name = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace!, null);
        using FeatureClass fcRelevanteEinzelflaechen = await GeoprocessingMethods.AnalysisOverlay.GetSpatialJoinAsync(fcEinzelflaechen, fcEinzugsflaechenSelektion, _scratchWorkspace!, name, GeoprocessingMethods.JoinOperationType.OneToMany, keepAll: false, GeoprocessingMethods.SpatialJoinMatchOptionType.Intersect, p.GetNextChild());

        string nameErweitert = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace!, null);
        using FeatureClass erweiterteEinzugsflaechen = await GeoprocessingMethods.AnalysisOverlay.GetSpatialJoinAsync(fcEinzugsflaechenAll, fcRelevanteEinzelflaechen, _scratchWorkspace!, nameErweitert, GeoprocessingMethods.JoinOperationType.OneToOne, keepAll: false, GeoprocessingMethods.SpatialJoinMatchOptionType.Intersect, p.GetNextChild());

        string nameIntersection = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace!, null);
        return await GeoprocessingMethods.AnalysisOverlay.GetIntersectionAsync(fcRelevanteEinzelflaechen, erweiterteEinzugsflaechen, _scratchWorkspace!, nameIntersection, withAttributeData: true, p.GetNextChild());
    }

    private void Vererben(Dictionary<int, List<OverlapResult>> dictionary, HashSet<int> einzugsflaechenIds, IFogProProgressor p)
    {
        // Chooses, per area, the catchment with the largest overlap, and applies it only if that
        // catchment is among the seeds. Example: area 5 with overlaps (A, 120) and (B, 80) takes
        // A's assignments; if only B was selected, area 5 stays unchanged.
        p.PrepareOwnTask(dictionary.Count);
        foreach (var element in dictionary)
        {
            p.Step();
            int flaecheId = element.Key;

            // Each list holds at least one entry, because GetOverlapResults adds an entry right
            // after creating the list; on equal areas MaxBy returns the first in list order.
            int einzugsflaecheId = element.Value.MaxBy(ezf => ezf.Area)!.Id;

            if (einzugsflaechenIds.Contains(einzugsflaecheId))
            {
                var uebernehmerFlaeche = _extranSystem.GetById<FlaecheDO>(flaecheId);
                var vererberEinzugsflaeche = _extranSystem.GetById<GipsEinzugsflaecheDO>(einzugsflaecheId);
                if (uebernehmerFlaeche != null)
                {
                    // Each assignment is checked separately, so an area may keep an existing
                    // Haltung yet receive a Regenwasserbehandlung it lacked.
                    if (uebernehmerFlaeche.HaltungRef == null || uebernehmerFlaeche.HaltungRef != null && BestehendeZuordnungenUeberschreiben)
                    {
                        uebernehmerFlaeche.Haltung = vererberEinzugsflaeche.Haltung;
                    }
                    if (uebernehmerFlaeche.RegenwasserbehandlungRef == null || uebernehmerFlaeche.RegenwasserbehandlungRef != null && BestehendeZuordnungenUeberschreiben)
                    {
                        uebernehmerFlaeche.Regenwasserbehandlung = vererberEinzugsflaeche.Regenwasserbehandlung;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the intersection output: "Id" is taken as the area ID and "Id_1" as the catchment ID,
    /// and each row becomes one OverlapResult in that area's list.
    /// </summary>
    private Dictionary<int, List<OverlapResult>> GetOverlapResults(FeatureClass fc, bool fiktiv, IFogProProgressor p)
    {
        Dictionary<int, List<OverlapResult>> dictionary = new Dictionary<int, List<OverlapResult>>();
        p.PrepareOwnTask(fc.GetCount());
        var cursor = fc.Search(null);
        while (cursor.MoveNext())
        {
            p.Step();
            var feature = (Feature)cursor.Current;
            if (feature == null)
            {
                continue;
            }
            // Rows without an integer area Id are skipped rather than failing the run.
            if (feature["Id"] is not int idFlaeche)
            {
                continue;
            }
            if (dictionary.ContainsKey(idFlaeche) == false)
            {
                dictionary.Add(idFlaeche, new List<OverlapResult>());
            }
            // Polygon overlaps use the intersected shape's area (0 if the shape is not a polygon);
            // virtual rows use Groesse scaled by 10000 so they are ranked in the same lists as
            // polygon areas.
            double area = fiktiv == false ? (feature.GetShape() as Polygon)?.Area ?? 0 : 10000 * (double)feature["Groesse"];
            int idEinzugsflaeche = (int)feature["Id_1"];
            dictionary[idFlaeche].Add(new OverlapResult(idEinzugsflaeche, area));
        }

        return dictionary;
    }

    protected async Task InitScratchWorkspace()
    {
        // The path is resolved first, and the geodatabase is then opened on the queued worker
        // thread.
        _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
        await QueuedTask.Run(() =>
         {
             _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
         });
    }

    /// <summary>
    /// Copies only the shape and the Id, stored under the field name "Id_" plus the source class
    /// name, which must match the field created by CreateFeatureClass. The cursor uses recycling,
    /// so each feature is read within its own loop pass.
    /// </summary>
    public static HashSet<int> CopyEinzugsflaechen(FeatureClass sourceFC, FeatureClass targetFC, QueryFilter filter, IFogProProgressor p)
    {
        HashSet<int> einzugsflaechenIds = new HashSet<int>();
        p.PrepareOwnTask(sourceFC.GetCount(filter));
        using RowCursor rowCursor = sourceFC.Search(filter, recycle: true);
        using InsertCursor insertCursor = targetFC.CreateInsertCursor();
        using FeatureClassDefinition definition = targetFC.GetDefinition();

        string shapeField = definition.GetShapeField();
        while (rowCursor.MoveNext())
        {
            p.Step();
            using Feature feature = (Feature)rowCursor.Current;
            var rowBuffer = targetFC.CreateRowBuffer();
            rowBuffer[shapeField] = feature.GetShape();
            // A null Id makes this cast throw, which ends the copy.
            int id = (int)feature["Id"];
            rowBuffer["Id_" + sourceFC.GetName()] = id;
            einzugsflaechenIds.Add(id);
            insertCursor.Insert(rowBuffer);
        }

        return einzugsflaechenIds;
    }

    /// <summary>
    /// Creates a scratch feature class named after the source, with the source's spatial reference
    /// and M/Z flags and a single integer field "Id_" plus the source name, the field
    /// CopyEinzugsflaechen fills.
    /// </summary>
    private FeatureClass CreateFeatureClass(FeatureClass sourceFeatureClass, GeometryType geometryType = GeometryType.Polygon)
    {
        using FeatureClassDefinition def = sourceFeatureClass.GetDefinition();

        var spRef = def.GetSpatialReference();

        List<FieldDescription> fieldDescriptions = new()
        {
            new FieldDescription("Id_" + sourceFeatureClass.GetName(), FieldType.Integer),
        };

        ShapeDescription shapeDescription = new ShapeDescription(geometryType, spRef)
        {
            HasM = def.HasM(),
            HasZ = def.HasZ()
        };

        FeatureClassDescription description = new FeatureClassDescription(
            def.GetName(),
            fieldDescriptions,
            shapeDescription);

        SchemaBuilder builder = new SchemaBuilder(_scratchWorkspace!);
        builder.Create(description);
        builder.Build();
        return _scratchWorkspace!.OpenDataset<FeatureClass>(def.GetName());
    }

    private async Task<FeatureClass> GetFilteredFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p, string whereClause)
    {
        string nameRelevanteFlaechen = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace!, null);
        // Writes the rows matching whereClause to a new uniquely named scratch feature class and
        // returns it, so later steps work on a filtered copy and not on project data.
        return await Common.GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(
            completeSourceFeatureClass,
            _scratchWorkspace!,
            nameRelevanteFlaechen,
            whereClause,
            p);
    }

    /// <summary>
    /// One overlap of an area with a catchment: the catchment ID and the measured size that
    /// Vererben ranks.
    /// </summary>
    private class OverlapResult
    {
        public OverlapResult(int id, double area)
        {
            Id = id;
            Area = area;
        }
        public int Id { get; }
        public double Area { get; }
    }

    //Überschreibt first
    private void MergeSecondIntoFirst(Dictionary<int, List<OverlapResult>> first, Dictionary<int, List<OverlapResult>> second)
    {
        // Lists for the same area are concatenated, so polygon and virtual overlaps compete
        // together in Vererben; areas found only in second are added as new entries.
        foreach (var kvp in second)
        {
            if (!first.ContainsKey(kvp.Key))
            {
                first[kvp.Key] = new List<OverlapResult>();
            }
            foreach (var element in kvp.Value)
            {
                first[kvp.Key].Add(element);
            }
        }
    }
}
