/*
 * Builds a polyline layer in the project map that shows, for each pipe (RohrDO) of the current
 * project, the paved and unpaved areas assigned to it, and switches that layer on and off through
 * a single shared instance. The first ToggleLayer opens the scratch file geodatabase and creates a
 * feature class with a name field and four area fields. It then finds the layer that the tool run
 * added to the map, names it, sets its chart renderer and inserts one feature per pipe. The next
 * ToggleLayer removes the layer and clears the layer and workspace references. SetMitGeometrie
 * selects which pair of area fields the chart draws: the pipe totals, or only the areas that lack
 * polygon geometry.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.GeometryUtils;
using FogProModule.ProxyInterfaces;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FeatureClass = ArcGIS.Core.Data.FeatureClass;
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;
using FieldType = ArcGIS.Core.Data.FieldType;

namespace FogProModule.Visualization2D;

internal class LayerLoaderZugeordneteFlaechen : LayerLoader
{
    /// <summary>
    /// Name of the feature class created in the scratch geodatabase; UpdateLayerProperties finds
    /// the map layer by comparing the path of this class.
    /// </summary>
    public static readonly string _featureClassName = "HaltungZugeordneteFlaechen";
    /// <summary>
    /// Guards only the creation of the single instance.
    /// </summary>
    private static readonly object _lock = new object();


    private readonly string _fieldName = "Name";
    private readonly string _fieldNameBefestigteFlaeche = "BefestigteFlaeche";
    private readonly string _fieldNameBefestigteFlaecheOhneGeometrische = "BefestigteFlaecheOhneGeometrische";
    private readonly string _fieldNameUnbefestigteFlaeche = "UnbefestigteFlaeche";
    private readonly string _fieldNameUnbefestigteFlaecheOhneGeometrische = "UnbefestigteFlaecheOhneGeometrische";
    /// <summary>
    /// Layer file passed to GetRenderer as the source of the chart renderer.
    /// </summary>
    private readonly string _lyrxFileZugeordneteFlaechen = "Zugeordnete_Flaechen_Symbolisierung.lyrx";
    /// <summary>
    /// The fields below are shared between toggles; a null _featureLayer means the layer is
    /// currently off.
    /// </summary>
    private static LayerLoaderZugeordneteFlaechen _instance;
    private string _scratchWorkspacePath;
    private Geodatabase _scratchWorkspace;
    private FeatureClass _featureClass;
    private FeatureLayer _featureLayer;

    private LayerLoaderZugeordneteFlaechen()
    {
    }

    /// <summary>
    /// Double-checked locking: the lock is taken only while no instance exists, and the second null
    /// check stops two threads from each creating one.
    /// </summary>
    public static LayerLoaderZugeordneteFlaechen Instance
    {
        get
        {
            if (_instance == null)
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new LayerLoaderZugeordneteFlaechen();
                }

            return _instance;
        }
    }

    /// <summary>
    /// Starts as true, so the chart first shows the total area fields.
    /// </summary>
    private bool FlaechenMitGeometrie { get; set; } = true;

    /// <summary>
    /// Does nothing when the value is unchanged; otherwise it reassigns the chart fields on the
    /// queued task, which does nothing if no matching layer is in the map.
    /// </summary>
    public async Task SetMitGeometrie(bool mitGeometrie)
    {
        if (FlaechenMitGeometrie != mitGeometrie)
        {
            FlaechenMitGeometrie = mitGeometrie;
            await QueuedTask.Run(() => { UpdateLayerProperties(); });
        }
    }

    public async Task ToggleLayer()
    {
        // The scratch path is fetched again on every toggle, before the queued work starts.
        _scratchWorkspacePath = await Common.ScratchWorkspace.ScratchWorkspaceManager.GetScratchGDBPathAsync();

        // Run returns a task of a task here, so the double await waits for the async lambda to
        // finish and not only to start.
        await await QueuedTaskProxy.Run(async () =>
        {
            if (_featureLayer == null)
            {
                _scratchWorkspace = new Geodatabase(
                    new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
                // Needs _scratchWorkspace, which is set on the line above, because
                // CreateFeatureClass creates the class there.
                _featureClass =
                    await CreateFeatureClass(ProjectRepository.Instance.CurrentProject.SpatialReference);
                // Must run after the class exists, because it searches the map for the layer added
                // by the geoprocessing run.
                _featureLayer = UpdateLayerProperties();
                FillFeatures();
            }
            else
            {
                // The user may already have removed the layer, so it is removed only if it is
                // still in the map.
                if (ProjectRepository.Instance.CurrentProject.FogProMap.EsriMap.GetLayersAsFlattenedList()
                    .Contains(_featureLayer))
                    ProjectRepository.Instance.CurrentProject.FogProMap.EsriMap.RemoveLayer(_featureLayer);
                // _featureClass is not cleared, so UpdateLayerProperties still searches the map
                // for its path.
                _featureLayer = null;
                _scratchWorkspace = null;
            }
        });
    }

    /// <summary>
    /// One insert cursor and one row buffer are reused for every pipe; all six values are
    /// overwritten each pass, so nothing carries over from the previous pipe.
    /// </summary>
    private void FillFeatures()
    {
        using var insertCursor = _featureClass.CreateInsertCursor();
        using var rowBuffer = _featureClass.CreateRowBuffer();
        using var featureDef = _featureClass.GetDefinition();
        var nameIdx = featureDef.FindField(_fieldName);
        var befIndx = featureDef.FindField(_fieldNameBefestigteFlaeche);
        var unbefIndx = featureDef.FindField(_fieldNameUnbefestigteFlaeche);
        var befOhneGeomIndx = featureDef.FindField(_fieldNameBefestigteFlaecheOhneGeometrische);
        var unbefOhneGeomIndx = featureDef.FindField(_fieldNameUnbefestigteFlaecheOhneGeometrische);
        var shapeField = featureDef.GetShapeField();
        var converter = new NetTopoGeometryConverter();
        var projectCrs = ProjectRepository.Instance.CurrentProject.SpatialReference;
        foreach (var haltung in ProjectRepository.Instance.CurrentProject.ExtranSystem.GetEnum<RohrDO>())
        {
            rowBuffer[nameIdx] = haltung.Name;
            rowBuffer[befIndx] = haltung.BefestigteFlaeche;
            rowBuffer[unbefIndx] = haltung.UnbefestigteFlaeche;
            // The flag pair (true, false) sums only paved areas; the next line uses (false, true)
            // for unpaved ones.
            rowBuffer[befOhneGeomIndx] = GetFlaecheOhneGeometrische(haltung, true, false);
            rowBuffer[unbefOhneGeomIndx] = GetFlaecheOhneGeometrische(haltung, false, true);
            rowBuffer[shapeField] = converter.GetEsriPolylineFromNetTopoLineString(haltung.Geometry, projectCrs);

            insertCursor.Insert(rowBuffer);
        }
    }

    /// <summary>
    /// Sums the Groesse of areas reachable from the pipe's references that match the requested type
    /// and have no geometry or are not polygon areas, following each area's own references
    /// recursively; for example, unpaved A (50, no geometry) referencing paved B (20, polygon with
    /// geometry) gives 50 for unpaved and 0 for paved.
    /// </summary>
    private double GetFlaecheOhneGeometrische(RohrDO rohr, bool bef, bool unbef)
    {
        double SumFlaecheOhneGeometrie(FlaecheDO flaeche, bool befestigt, bool unbefestigt, HashSet<FlaecheDO> visited)
        {
            visited ??= new HashSet<FlaecheDO>();
            // HashSet.Add returns false for an area already seen, so an area counts once per tree
            // and reference cycles end.
            if (!visited.Add(flaeche)) return 0;
            var result = 0.0;
            // An area with geometry that is a polygon area is skipped, but its references are
            // still followed.
            if ((flaeche.Geometry == null || !flaeche.Polygonflaeche) && ((flaeche.Typ == ETypFlaechenArt2.Befestigt && befestigt) ||
                (flaeche.Typ == ETypFlaechenArt2.Unbefestigt && unbefestigt)))
            {
                result += flaeche.Groesse;
            }

            if (flaeche.ListRefs != null)
            {
                foreach (var refFlaeche in flaeche.ListRefs.OfType<FlaecheDO>())
                {
                    result += SumFlaecheOhneGeometrie(refFlaeche, befestigt, unbefestigt, visited);
                }
            }

            return result;
        }
        var flaechenFlaeche = 0.0;
        foreach (var flaeche in rohr.ListRefs.OfType<FlaecheDO>())
        {
            // Passing null starts a new visited set for each area the pipe references directly.
            flaechenFlaeche += SumFlaecheOhneGeometrie(flaeche, bef, unbef, null);
        }

        return flaechenFlaeche;
    }

    /// <summary>
    /// Creates the polyline class by geoprocessing in _scratchWorkspace, which must already be set,
    /// and then adds the fields one at a time; each area-without-geometry field gets the same alias
    /// as its total field.
    /// </summary>
    public async Task<FeatureClass> CreateFeatureClass(SpatialReference spatialReference)
    {
        var result = await ManagementFeatureClass.CreateFeatureClass(
            _scratchWorkspace,
            _featureClassName, GeometryType.Polyline,
            spatialReference, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);

        await ManagementFields.AddField(result, _fieldName, FieldType.String);
        await ManagementFields.AddFieldWithAlias(result, _fieldNameBefestigteFlaeche, FieldType.Double,
            Resources.BefestigteFlaeche);
        await ManagementFields.AddFieldWithAlias(result, _fieldNameUnbefestigteFlaeche, FieldType.Double,
            Resources.UnbefestigteFlaeche);
        await ManagementFields.AddFieldWithAlias(result, _fieldNameBefestigteFlaecheOhneGeometrische,
            FieldType.Double, Resources.BefestigteFlaeche);
        await ManagementFields.AddFieldWithAlias(result, _fieldNameUnbefestigteFlaecheOhneGeometrische,
            FieldType.Double, Resources.UnbefestigteFlaeche);

        return result;
    }

    /// <summary>
    /// Returns null if the class has not been created or no feature layer in the map points to its
    /// path; otherwise it returns the renamed layer.
    /// </summary>
    private FeatureLayer UpdateLayerProperties()
    {
        if (_featureClass == null)
            return null;

        var featureLayer = ProjectRepository.Instance.CurrentProject.FogProMap.EsriMap.GetLayersAsFlattenedList()
            .FirstOrDefault(l => l is FeatureLayer layer && layer.GetFeatureClass().GetPath() == _featureClass.GetPath()) as FeatureLayer;
        if (featureLayer == null)
            return null;
        featureLayer.SetName(Resources.ZugeordneteFlaechen);

        if (GetRenderer(featureLayer, _lyrxFileZugeordneteFlaechen,
            false) is CIMChartRenderer chartRenderer)
        {
            // Chart field slot 0 holds the paved area and slot 1 the unpaved area, so the renderer
            // from the layer file must have at least two field names.
            if (!FlaechenMitGeometrie)
            {
                chartRenderer.FieldNames[0] = _fieldNameBefestigteFlaecheOhneGeometrische;
                chartRenderer.FieldNames[1] = _fieldNameUnbefestigteFlaecheOhneGeometrische;
            }
            else
            {
                chartRenderer.FieldNames[0] = _fieldNameBefestigteFlaeche;
                chartRenderer.FieldNames[1] = _fieldNameUnbefestigteFlaeche;
            }

            // The modified renderer takes effect only once it is set back on the layer.
            SetRenderer(featureLayer, chartRenderer);
        }

        return featureLayer;
    }
}
