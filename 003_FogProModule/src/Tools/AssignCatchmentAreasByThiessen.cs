/*
 * Assigns catchment areas (Einzugsflaechen) to pipes (Haltungen) by building Thiessen polygons
 * around straight pipe lines and cutting the areas along them. When AlleFlaechenTeilen is set, one
 * Thiessen set is built for all selected pipes, written to a scratch feature class and intersected
 * with the exported catchment areas. The intersection rows are then grouped per area. Otherwise
 * each area is handled alone: only the pipes whose features intersect it feed its Thiessen set,
 * and the polygons are clipped to the area in memory. Both paths end in ApplyAssignment between
 * BeforeExtranOperation and AfterExtranOperation, and the scratch workspace must be opened before
 * the all-at-once path runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Properties;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Proxies;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using Evdania.IO;
using NetTopologySuite.Geometries;
using Thiessen;
using Thiessen.CoreGeometry;
using Thiessen.Definition;
using ThiessenGeometry;

namespace FogProModule.Tools;

class AssignCatchmentAreasByThiessen
{
    /// <summary>
    /// Scratch file geodatabase opened by InitScratchWorkspace; it stays null on the per-area path,
    /// which never touches it.
    /// </summary>
    protected Geodatabase? _scratchWorkspace;

    /// <summary>
    /// Supplies the mode flag and, through the AssignCatchmentAreas helpers, the selected pipes and
    /// areas.
    /// </summary>
    private readonly IAssigCatchmentAreasProperties _properties;
    private readonly string _progressMessage = Resources.AssignEinzugsflaechen + " (Thiessen)";
    /// <summary>
    /// Integer field that carries the pipe Id into the scratch Thiessen feature class and on into
    /// each intersection row, where GetAssignments reads it back.
    /// </summary>
    private readonly string _fieldNameIdHaltung = "IdHaltung";
    private readonly string _einzugsflaecheTableName = "GipsEinzugsflaeche";

    /// <summary>
    /// Read once when the instance is created, so a project switch after construction is not seen
    /// by this instance.
    /// </summary>
    private readonly FogProProject _project = ProjectRepository.Instance.CurrentProject;

    public AssignCatchmentAreasByThiessen(IAssigCatchmentAreasProperties viewModel)
    {
        _properties = viewModel;
    }

    /// <summary>
    /// The path is resolved asynchronously, but the Geodatabase is opened inside QueuedTask.Run
    /// because ArcGIS Core data objects have to be created on the queued worker thread.
    /// </summary>
    private async Task InitScratchWorkspace()
    {
        var scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();

        await QueuedTask.Run(() =>
        {
            _scratchWorkspace =
                new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(scratchWorkspacePath)));
        });
    }

    public async Task ExecuteAsync()
    {
        using var mainProgressor = new RootProgressor(_progressMessage, false);
        // Both branches run entirely inside this scope, so it is disposed only after the edits and
        // AfterExtranOperation have finished.
        using (var suspender = new FogProCustomActionSuspend())
        {
            if (_properties.AlleFlaechenTeilen)
            {
                await InitScratchWorkspace();
                // QueuedTaskProxy.Run yields the task of the async lambda, so the outer await only
                // waits for scheduling and the second await waits for AssignAllWithinOneStep
                // itself.
                await await QueuedTaskProxy.Run(async () => { await AssignAllWithinOneStep(mainProgressor); },
                    mainProgressor);
            }
            else
            {
                // Progress is split into two shares: the synchronous assignment on the queued task
                // and the follow-up AfterExtranOperation.
                mainProgressor.PrepareSimpleTaskSharing(2);
                // Das ist nicht trivial parallelisierbar, Also dann im QueuedTask in mehreren Teilen:
                await _project.BeforeExtranOperation();
                await QueuedTaskProxy.Run(() => { AssignOnlyIntersected(mainProgressor.GetNextChild()); },
                    mainProgressor);
                await _project.AfterExtranOperation(Resources.AssignEinzugsflaechen,
                    mainProgressor.GetNextChild());
            }
        }
    }

    /// <summary>
    /// Returns the scratch feature class name, or null when Thiessen generation failed or produced
    /// no polygons; progress is split between building the polygons and writing them. Requires
    /// _scratchWorkspace to be open.
    /// </summary>
    private string GetThiessenFeatureClass(List<RohrDO> haltungen,
        List<GipsEinzugsflaecheDO> einzugsflaechen, IFogProProgressor p)
    {
        p.PrepareSimpleTaskSharing(2);
        var thiessenResultPolygonsCollection = GetThiessenPolygons(haltungen, einzugsflaechen, p.GetNextChild());
        if (thiessenResultPolygonsCollection == null || !thiessenResultPolygonsCollection.Polygons.Any())
        {
            return null;
        }

        string thiessenFeatureClassName =
            NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace!);
        CreateThiessenFeatureClass(thiessenFeatureClassName, _scratchWorkspace!);
        PopulateThiessenFeatureClass(thiessenFeatureClassName, _scratchWorkspace!,
            thiessenResultPolygonsCollection, p.GetNextChild());

        return thiessenFeatureClassName;
    }

    private IThiessenResultPolygonsCollection? GetThiessenPolygons(List<RohrDO> haltungen,
        List<GipsEinzugsflaecheDO> einzugsflaechen, IFogProProgressor p)
    {
        // Sets a process-wide default factory on every call, so the Thiessen library works with
        // the NetTopologySuite-backed geometry types that the casts to GeoApiPolygon below rely
        // on.
        EngineGeometryFactory.Default = new GeoApiGeometryFactory();
        var thiessenBuilder =
            new ThiessenPolygonBuilderForLines(GetBoundary(einzugsflaechen, haltungen, p),
                CreateInputLines(haltungen), CreateStandardOptions());

        IThiessenResultPolygonsCollection? thiessenResultPolygonsCollection = null;
        // Any exception from the builder is logged and swallowed, and null is returned; every
        // caller treats null the same way as an empty polygon set.
        try
        {
            thiessenResultPolygonsCollection = thiessenBuilder.BuildPolygons();
        }
        catch (Exception e)
        {
            Logger.Log.Message(
                "Fehler bei der Thiessen-Generierung: " + e.Message);
        }

        return thiessenResultPolygonsCollection;
    }


    private async Task AssignAllWithinOneStep(IFogProProgressor p)
    {
        // Four equal shares: Thiessen feature class, export of the areas, intersection, and
        // applying plus AfterExtranOperation.
        int nbrOfSteps = 4;
        p.PrepareSimpleTaskSharing(nbrOfSteps);

        List<RohrDO> haltungen = AssignCatchmentAreas.GetHaltungen(_properties).ToList();
        List<GipsEinzugsflaecheDO> einzugsflaechen =
            AssignCatchmentAreas.GetEinzugsflaechen(_properties).ToList();
        // Empty selections throw before any scratch data is created.
        if (!einzugsflaechen.Any())
        {
            throw new InvalidOperationException(Resources.KeineModellierungsflaechenZuVerabreiten);
        }

        if (!haltungen.Any())
        {
            throw new InvalidOperationException(Resources.KeineHaltungenZuVerarbeiten);
        }

        // Without Thiessen polygons there is nothing to intersect, so the run stops with a clear error.
        string thiessenFeatureClassName = GetThiessenFeatureClass(haltungen, einzugsflaechen,
            p.GetNextChild())
            ?? throw new InvalidOperationException("Fehler bei der Thiessen-Generierung: keine Thiessen-Polygone erzeugt");

        // The filter is applied to the whole GipsEinzugsflaeche table rather than to the
        // selection, so GetAssignments later drops rows whose Id is not among the selected areas.
        string whereClause = "IsEinzugsflaeche = 1";

        var completeEinzugsflaechen = _project.EsriGeodatabase.OpenDataset<FeatureClass>(_einzugsflaecheTableName);
        var einzugsFlaechenFeatureClass =
            await GetFeatureClassInScratchWorkspaceAsync(completeEinzugsflaechen, p.GetNextChild(), whereClause);

        // Each intersection row is one piece of one area lying in one pipe's Thiessen polygon. It
        // carries the area Id and IdHaltung, and is written to a scratch class named after the
        // Thiessen class plus "_Intersect".
        var assignments = GetAssignments(
            await Common.GeoprocessingMethods.AnalysisOverlay.GetIntersectionAsync(
                _scratchWorkspace.OpenDataset<FeatureClass>(
                    thiessenFeatureClassName),
                einzugsFlaechenFeatureClass, _scratchWorkspace,
                thiessenFeatureClassName + "_Intersect", true,
                p.GetNextChild()), haltungen, einzugsflaechen);

        // The edits are bracketed by Before/AfterExtranOperation in the same way as on the
        // per-area path.
        await ProjectRepository.Instance.CurrentProject.BeforeExtranOperation();
        ApplyAssignments(assignments);
        await ProjectRepository.Instance.CurrentProject.AfterExtranOperation(Resources.AssignEinzugsflaechen,
            p.GetNextChild());
    }

    private void ApplyAssignments(Dictionary<GipsEinzugsflaecheDO, List<Assignment>> assignments)
    {
        foreach (var pair in assignments)
        {
            ApplyAssignment(pair.Key, pair.Value);
        }
    }


    /// <summary>
    /// One assignment just sets the pipe reference and keeps the area. Several assignments replace
    /// the area by clones, one per pipe piece, with fresh names derived from the original name, and
    /// then delete the original. With an empty list the area is left as it is.
    /// </summary>
    private void ApplyAssignment(GipsEinzugsflaecheDO original, List<Assignment> assignments)
    {
        // Example: if area A is cut into three pieces, GetNewNames(A.Name, 3) yields three names,
        // three clones are added with those names and pieces, and A is deleted.
        if (assignments.Count == 1)
        {
            original.HaltungRef = assignments[0].Haltung;
        }
        else if (assignments.Count > 1)
        {
            // Splitten
            var newNames = _project.ExtranSystem.GetNewNames<GipsEinzugsflaecheDO>(original.Name, assignments.Count);
            int i = 0;
            foreach (var assignment in assignments)
            {
                GipsEinzugsflaecheDO newFlaeche = original.Clone<GipsEinzugsflaecheDO>();
                // The clone would otherwise keep the original's Id, which is deleted right after
                // the loop.
                newFlaeche.Id = 0;
                newFlaeche.Geometry = assignment.Geometry;
                newFlaeche.HaltungRef = assignment.Haltung;
                newFlaeche.Name = newNames[i++];
                _project.ExtranSystem.AddNew(newFlaeche);
            }

            _project.ExtranSystem.Delete(original);
        }
    }


    /// <summary>
    /// Runs synchronously on the queued task with one progress share per area. ToDictionary throws
    /// if two selected pipes share an Id.
    /// </summary>
    private void AssignOnlyIntersected(IFogProProgressor p)
    {
        List<RohrDO> haltungen = AssignCatchmentAreas.GetHaltungen(_properties).ToList();
        List<GipsEinzugsflaecheDO> einzugsflaechen =
            AssignCatchmentAreas.GetEinzugsflaechen(_properties).ToList();

        var haltungById = haltungen.ToDictionary(ent => ent.Id, ent => ent);

        int nbrOfSteps = einzugsflaechen.Count;
        p.PrepareSimpleTaskSharing(nbrOfSteps);
        foreach (GipsEinzugsflaecheDO einzugsflaeche in einzugsflaechen)
        {
            AssignEinzugsflaeche(einzugsflaeche, haltungById, p.GetNextChild());
        }
    }

    /// <summary>
    /// An area is left unchanged when there are no pipes at all, when no selected pipe feature
    /// intersects it, or when Thiessen generation returns nothing. Pipes near the area that do not
    /// cross it are not considered.
    /// </summary>
    private void AssignEinzugsflaeche(GipsEinzugsflaecheDO einzugsflaeche, Dictionary<int, RohrDO> haltungById,
        IFogProProgressor p)
    {
        if (!haltungById.Any())
        {
            return;
        }

        var haltungenIntersecting = GetHaltungenIntersectingGeometry(haltungById, einzugsflaeche.Geometry);
        if (!haltungenIntersecting.Any())
        {
            return; // Überspringen wir, wenn er keine Haltungen gibt
        }


        // The two shares of this area's progress are polygon building and clipping plus
        // assignment.
        p.PrepareSimpleTaskSharing(2); // Overall Polygon-Bildung, Assignment

        var thiessenResultPolygons =
            GetThiessenPolygons(haltungenIntersecting.Values.ToList(), [einzugsflaeche], p.GetNextChild());
        if (thiessenResultPolygons == null || !thiessenResultPolygons.Polygons.Any())
        {
            return;
        }

        CreateAndAssignEinzugsflaechenFromPolygons(einzugsflaeche, thiessenResultPolygons, haltungById,
            p.GetNextChild());
    }

    private void CreateAndAssignEinzugsflaechenFromPolygons(GipsEinzugsflaecheDO original,
        IThiessenResultPolygonsCollection polygons, Dictionary<int, RohrDO> haltungById, IFogProProgressor p)
    {
        // Each polygon's Oid is the pipe Id given to its InputLine. Example: a single intersecting
        // pipe yields one polygon over the whole envelope, the clip equals the area, and
        // ApplyAssignment only sets HaltungRef.
        p.PrepareOwnTask(polygons.PolygonCount);
        var assignments = new List<Assignment>();
        foreach (var result in polygons.Polygons)
        {
            p.Step();
            int haltungId = result.Oid;
            // Polygons whose Oid is not a selected pipe are dropped rather than assigned.
            if (!haltungById.ContainsKey(haltungId))
            {
                continue;
            }

            var mpoly = ((GeoApiPolygon)result.Shape).InternalShape;
            var intersection = original.Geometry.Intersection(mpoly);
            MultiPolygon clippedArea = null;
            // An empty or mixed intersection is neither Polygon nor MultiPolygon and ends as null,
            // so it is skipped like a sliver. If every piece is skipped, the list stays empty and
            // the area is unchanged.
            if (intersection is NetTopologySuite.Geometries.Polygon poly)
            {
                clippedArea = GeometryUtils.CreateMultiPolygon(poly);
            }
            else if (intersection is MultiPolygon multiPolygon)
            {
                clippedArea = multiPolygon;
            }

            if (clippedArea == null || clippedArea.Area < 0.0001)
            {
                continue;
            }

            var assignment = new Assignment(haltungById[haltungId], clippedArea);
            assignments.Add(assignment);
        }

        ApplyAssignment(original, assignments);
    }

    /// <summary>
    /// Converts the area to an ArcGIS polygon in the project spatial reference and queries the Rohr
    /// dataset for intersecting features. Only Ids present in the selection are kept, and the
    /// indexer keeps one entry per Id even if the cursor returns duplicates.
    /// </summary>
    private Dictionary<int, RohrDO> GetHaltungenIntersectingGeometry(Dictionary<int, RohrDO> haltungById,
        MultiPolygon geometry)
    {
        ArcGIS.Core.Geometry.Polygon esriPoly =
            new NetTopoGeometryConverter().GetEsriPolygonFromNetTopoMultiPolygon(geometry, _project.SpatialReference);

        var spatialQueryFilter = new SpatialQueryFilter
        {
            FilterGeometry = esriPoly,
            SpatialRelationship = SpatialRelationship.Intersects
        };

        using var rohrFeatureClass = _project.Geodatabase.OpenDataset("Rohr");
        Dictionary<int, RohrDO> haltungenIntersecting = new Dictionary<int, RohrDO>();
        // The second argument false requests a non-recycling cursor, so each row returned is a
        // separate object.
        using var rowCursor = rohrFeatureClass.Search(spatialQueryFilter, false);
        while (rowCursor.MoveNext())
        {
            var id = Convert.ToInt32(rowCursor.Current["Id"]);
            if (haltungById.TryGetValue(id, out var haltung))
            {
                haltungenIntersecting[id] = haltung;
            }
        }

        return haltungenIntersecting;
    }


    /// <summary>
    /// Groups intersection rows by original area. Rows whose area Id is not in the selection or
    /// whose piece is below 0.0001 square units are skipped. An area can get an empty list when its
    /// only pieces belong to unknown pipes; ApplyAssignment then leaves it as it is.
    /// </summary>
    private Dictionary<GipsEinzugsflaecheDO, List<Assignment>> GetAssignments(FeatureClass intersectThiessenEinzugsflaechen,
        List<RohrDO> haltungen, List<GipsEinzugsflaecheDO> einzugsflaechen)
    {
        NetTopoGeometryConverter converter = new NetTopoGeometryConverter();
        var intersectThiessenEinzugsflaechenCursor = intersectThiessenEinzugsflaechen.Search();
        Dictionary<GipsEinzugsflaecheDO, List<Assignment>> assignments = new();

        // Both lookups throw on duplicate Ids. An intersection row whose "Id" matches no selected
        // area is skipped.
        var einzugsflaechenById = einzugsflaechen.ToDictionary(e => e.Id);
        var haltungenById = haltungen.ToDictionary(h => h.Id);
        while (intersectThiessenEinzugsflaechenCursor.MoveNext())
        {
            int einzugsflaechenId = Convert.ToInt32(intersectThiessenEinzugsflaechenCursor.Current["Id"]);
            einzugsflaechenById.TryGetValue(einzugsflaechenId, out var original);
            if (original == null)
            {
                continue;
            }

            // Pieces smaller than 0.0001 square map units are treated as slivers from the overlay
            // and ignored.
            var mpoly =
                converter.GetNetTopoMultiPolygonFromEsriPolygon((ArcGIS.Core.Geometry.Polygon)intersectThiessenEinzugsflaechenCursor
                    .Current["Shape"]);
            if (mpoly.Area < 0.0001)
            {
                continue;
            }

            // The list is created before the pipe check, so an area can end with an empty list.
            if (!assignments.ContainsKey(original))
            {
                assignments[original] = new List<Assignment>();
            }

            // A direct unboxing cast, so the field value must be a boxed int; any other type
            // throws here.
            int idHaltung = (int)intersectThiessenEinzugsflaechenCursor.Current[_fieldNameIdHaltung];
            if (haltungenById.ContainsKey(idHaltung))
            {
                assignments[original].Add(new Assignment(haltungenById[idHaltung], mpoly));
            }
        }

        return assignments;
    }


    /// <summary>
    /// Exports the features matching whereClause into the scratch geodatabase under a fresh name
    /// and returns that new feature class.
    /// </summary>
    private async Task<FeatureClass> GetFeatureClassInScratchWorkspaceAsync(FeatureClass completeSourceFeatureClass,
        IFogProProgressor p,
        string whereClause)
    {
        string tempFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
        return await Common.GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass,
            _scratchWorkspace,
            tempFeatureClassName, whereClause, p);
    }

    /// <summary>
    /// Writes one feature per Thiessen polygon, storing its Oid (the pipe Id) in IdHaltung. All
    /// creates are queued in one EditOperation and executed once, and a failed execution throws
    /// with the operation's error message. Null or empty input returns without opening the class.
    /// </summary>
    public void PopulateThiessenFeatureClass(string featureClassName, Geodatabase geodatabase,
        IThiessenResultPolygonsCollection polygons, IFogProProgressor p)
    {
        if (polygons == null || !polygons.Polygons.Any())
        {
            return;
        }

        NetTopoGeometryConverter2 converter = new NetTopoGeometryConverter2();
        using var thiessenFeatureClass = geodatabase.OpenDataset<FeatureClass>(featureClassName);
        using var definition = thiessenFeatureClass.GetDefinition();
        string shapeFieldName = definition.GetShapeField();

        p.PrepareOwnTask(polygons.PolygonCount);
        var editOperation = new EditOperation();

        foreach (var result in polygons.Polygons)
        {
            p.Step();
            var mpoly = ((GeoApiPolygon)result.Shape).InternalShape;

            var polygon = converter.GetEsriPolygonFromNetTopoMultiPolygon(mpoly, _project.SpatialReference);

            var attributes = new Dictionary<string, object>
            {
                { _fieldNameIdHaltung, result.Oid },
                { shapeFieldName, polygon }
            };

            editOperation.Create(thiessenFeatureClass, attributes);
        }

        if (!editOperation.Execute())
        {
            throw new Exception("Fehler beim Befüllen der Thiessen-Feature-Class: " + editOperation.ErrorMessage);
        }
    }

    /// <summary>
    /// Schema is one integer IdHaltung field plus a polygon shape in the project spatial reference.
    /// SchemaBuilder.Build performs the queued create.
    /// </summary>
    private void CreateThiessenFeatureClass(string featureClassName, Geodatabase gdb)
    {
        var idHaltungFieldDescription = new ArcGIS.Core.Data.DDL.FieldDescription(_fieldNameIdHaltung,
            ArcGIS.Core.Data.FieldType.Integer);
        var shapeDescription =
            new ArcGIS.Core.Data.DDL.ShapeDescription(GeometryType.Polygon, _project.SpatialReference);
        var columns = new List<ArcGIS.Core.Data.DDL.FieldDescription> { idHaltungFieldDescription };
        var featureClassDescription = new ArcGIS.Core.Data.DDL.FeatureClassDescription(featureClassName, columns,
            shapeDescription);
        var schemaBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(gdb);
        schemaBuilder.Create(featureClassDescription);
        schemaBuilder.Build();
    }

    /// <summary>
    /// Builds a rectangle around every area geometry and every straight pipe line; elements without
    /// geometry are skipped. Progress has one step per area and per pipe. Example: areas spanning x
    /// 0..100 and y 0..50 give a boundary of -1..101 by -1..51 after the one-unit margin.
    /// </summary>
    private IEnginePolygon? GetBoundary(IEnumerable<GipsEinzugsflaecheDO> einzugsflaechen,
        IEnumerable<RohrDO> haltungen, IFogProProgressor p)
    {
        if (!einzugsflaechen.Any())
        {
            return null;
        }

        MultiPolygon overallResult = null;

        NetTopologySuite.Geometries.Envelope? env = null;
        // Count() is called on IEnumerable, so a lazy sequence would be enumerated once for
        // counting and again in the loops.
        p.PrepareOwnTask(einzugsflaechen.Count() + haltungen.Count());
        foreach (var flaeche in einzugsflaechen)
        {
            p.Step();
            var elementEnvelope = flaeche.GetGeometry()?.EnvelopeInternal;
            // The first non-null envelope becomes env itself and is then grown in place by
            // ExpandToInclude.
            if (env == null)
            {
                env = elementEnvelope;
            }
            else if (elementEnvelope != null)
            {
                env.ExpandToInclude(elementEnvelope);
            }
        }

        foreach (var haltung in haltungen)
        {
            p.Step();
            var elementEnvelope = GetSimplifiedLine(haltung)?.EnvelopeInternal;
            if (env == null)
            {
                env = elementEnvelope;
            }
            else if (elementEnvelope != null)
            {
                env.ExpandToInclude(elementEnvelope);
            }
        }

        // Adds one map unit on every side of the combined envelope.
        env!.ExpandBy(1, 1);
        overallResult = ConvertEnvelopeToMultiPolygon(env);

        return GeoApiGeometryFactory.GeoApiDefault.CreateEngineShape(overallResult);
    }

    /// <summary>
    /// The ring runs MinX/MinY, MinX/MaxY, MaxX/MaxY, MaxX/MinY and repeats the first corner,
    /// because a linear ring has to be closed.
    /// </summary>
    private MultiPolygon ConvertEnvelopeToMultiPolygon(NetTopologySuite.Geometries.Envelope envelope)
    {
        return GeometryUtils.CreateMultiPolygon(new[]
        {
            new Coordinate(envelope.MinX, envelope.MinY),
            new Coordinate(envelope.MinX, envelope.MaxY), new Coordinate(envelope.MaxX, envelope.MaxY),
            new Coordinate(envelope.MaxX, envelope.MinY), new Coordinate(envelope.MinX, envelope.MinY)
        });
    }

    /// <summary>
    /// Pipes without Geometry are logged and skipped. Pipes whose manhole coordinates are
    /// incomplete are skipped without a log entry. The pipe Id becomes the InputLine Id and comes
    /// back as the polygon Oid.
    /// </summary>
    private List<InputLine> CreateInputLines(List<RohrDO> haltungen)
    {
        List<InputLine> inputLines = new List<InputLine>();
        foreach (var haltung in haltungen)
        {
            if (haltung.Geometry is null)
            {
                Logger.Log.Message("Thiessen-Generierung: Keine Geometrie für Haltung " + haltung.Name +
                                   "; überspringe..");
                continue;
            }

            LineString line = GetSimplifiedLine(haltung);
            if (line is not null)
            {
                inputLines.Add(new InputLine(haltung.Id,
                    new GeoApiPolyline() { InternalShape = line }));
            }
        }

        return inputLines;
    }

    /// <summary>
    /// Uses a straight segment from the upper to the lower manhole and ignores any bends in the
    /// stored pipe geometry. Returns null if either manhole or any of its four coordinates is
    /// missing.
    /// </summary>
    private LineString? GetSimplifiedLine(RohrDO rohr)
    {
        if (rohr.SchachtObenRef?.XKoordinate is null || rohr.SchachtObenRef?.YKoordinate is null
            || rohr.SchachtUntenRef?.XKoordinate is null || rohr.SchachtUntenRef?.YKoordinate is null)
        {
            return null;
        }

        return GeometryUtils.CreateLineString([
            new Coordinate(rohr.SchachtObenRef.XKoordinate.Value, rohr.SchachtObenRef.YKoordinate.Value),
            new Coordinate(rohr.SchachtUntenRef.XKoordinate.Value, rohr.SchachtUntenRef.YKoordinate.Value)
        ]);
    }

    private ISimplifiedThiessenForLineConstructionOptions CreateStandardOptions()
    {
        ExtendedThiessenForLineConstructionOptions options =
            new ExtendedThiessenForLineConstructionOptions();
        options.ProgressTemplateMessage = "step {0} of {1}";
        // Tolerance is given in map units of the input coordinates.
        options.Tolerance = 0.25d;
        return options;
    }

    /// <summary>
    /// Immutable pairing of a pipe with the piece of area geometry to assign to it.
    /// </summary>
    private class Assignment
    {
        public RohrDO Haltung { get; }

        public MultiPolygon Geometry { get; }

        public Assignment(RohrDO haltung, MultiPolygon geometry)
        {
            Haltung = haltung;
            Geometry = geometry;
        }
    }
}
