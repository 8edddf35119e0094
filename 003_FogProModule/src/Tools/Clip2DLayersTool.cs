/*
 * Clips selected 2D feature classes of the project geodatabase to the model boundary feature class
 * and writes the result back into those same classes. ExecuteAsync collects the chosen class names
 * and opens a scratch file geodatabase. For each class, ClipAndAnalyse runs a geoprocessing clip,
 * and optionally a multipart-to-singlepart split, into that scratch geodatabase. Analyse then
 * groups the output rows by Id into _dictClippedObjects and _objectParts, and Set turns those two
 * collections into one edit operation. The collections are rebuilt for every class, so Analyse
 * must run right before Set for the same class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Proxies;

namespace FogProModule.Tools;

internal class Clip2DLayersTool
{
    /// <summary>
    /// Only read by ClippedObject, which leaves this field out when it copies attributes for new
    /// features.
    /// </summary>
    internal static string _fieldNameShapeArea = "Shape_Area";
    /// <summary>
    /// Clip output rows are matched to input features through this field, so input features sharing
    /// an Id value are handled as one object.
    /// </summary>
    internal static string _fieldNameId = "Id";

    private FogProProject _project;

    private string _scratchWorkspacePath;
    /// <summary>
    /// Null until InitScratchWorkspace has run; every buffer, clip and split output is written
    /// here.
    /// </summary>
    private Geodatabase? _scratchWorkspace;

    private Geodatabase _geodatabase;

    private string _nameClippingFeatureClass = FogProLayerNames.FeatureClassNames[EFeatureClasses.Modellgrenze];
    private List<string> _inputLayers = new List<string>();

    /// <summary>
    /// Per-class state filled by Analyse: one clipped object per Id, and the Ids that came out of
    /// the clip as more than one row.
    /// </summary>
    private Dictionary<int, ClippedObject> _dictClippedObjects;
    private List<int> _objectParts;


    private string OperationName => Properties.Resources.Cut2DLayers_Title;

    public bool Layer2dAbflusshindernis { get; set; }
    public bool LayerBruchkante { get; set; }
    public bool LayerStrassenablauf { get; set; }
    public bool LayerGelaendeaenderung { get; set; }

    public bool LayerDetailgebiet { get; set; }
    public bool SchneidenMitAbstand { get; set; }
    public bool MultipartFeaturesTeilen { get; set; }

    /// <summary>
    /// Only read when SchneidenMitAbstand is set; null or 0 leaves the boundary unbuffered.
    /// </summary>
    public double? AbstandZuAusschneidegrenzen { get; set; }

    public Clip2DLayersTool(FogProProject project)
    {
        _project = project;
        _geodatabase = project.EsriGeodatabase;
    }

    public async Task ExecuteAsync()
    {
        // The order of these checks fixes the order in which classes are processed and progress is
        // reported.
        if (Layer2dAbflusshindernis)
            _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Abflusshindernis2D]);
        if (LayerBruchkante)
            _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Bruchkante]);
        if (LayerStrassenablauf)
            _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Strassenablauf]);
        if (LayerGelaendeaenderung)
            _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Gelaendeaenderung]);
        if (LayerDetailgebiet)
            _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Detailgebiet]);

        int taskCount = _inputLayers.Count;

        using RootProgressor mainProgressor = new RootProgressor(OperationName);
        // One progress share per selected class; each class later takes a child progressor that is
        // stepped twice.
        mainProgressor.PrepareSimpleTaskSharing(taskCount);

        // Must finish before InternalExecute, because the buffer, clip and split outputs all go to
        // _scratchWorkspace.
        await InitScratchWorkspace();

        // The proxy's result is the task returned by the async lambda, so the first await yields
        // that inner task and the second waits until every class has been processed.
        await await QueuedTaskProxy.Run<Task>(async () =>
        {
            await InternalExecute(mainProgressor);
        }, mainProgressor);
    }

    private async Task InitScratchWorkspace()
    {
        _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();

        await QueuedTask.Run(() =>
        {
            // The geodatabase handle is opened inside QueuedTask.Run, the worker thread on which
            // ArcGIS Pro's core data API is called.
            _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
        });
    }

    private async Task InternalExecute(IFogProProgressor p)
    {
        // The boundary, buffered or not, is resolved once and reused for every class.
        FeatureClass featureClassForClipping = await GetFeatureClassForClipping();

        foreach (var featureClassName in _inputLayers)
        {
            IFogProProgressor layerProgressor = p.GetNextChild();

            layerProgressor.PrepareOwnTask(2);

            layerProgressor.Step();
            await ClipAndAnalyse(featureClassName, featureClassForClipping);

            layerProgressor.Step();
            // Editing also runs on the queued thread, and Set reads the collections that
            // ClipAndAnalyse has just filled for this class.
            await QueuedTask.Run(() => Set(featureClassName));
        }
    }

    private async Task<FeatureClass> GetFeatureClassForClipping()
    {
        FeatureClass featureClassForClipping = _geodatabase.OpenDataset<FeatureClass>(_nameClippingFeatureClass);

        if (SchneidenMitAbstand)
        {
            if (AbstandZuAusschneidegrenzen != null && AbstandZuAusschneidegrenzen != 0)
            {
                // The distance is negated before buffering, so a value of 5 is passed as -5, which
                // for a polygon buffer pulls the boundary inward by 5.
                double distance = -1 * AbstandZuAusschneidegrenzen.Value;

                // The buffer is written to a fresh scratch class and replaces the original
                // boundary for all later clips.
                string bufferFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);

                featureClassForClipping =
                    await AnalysisProximity.GetBufferAsync(featureClassForClipping, distance, _scratchWorkspace,
                        bufferFeatureClassName);
            }
        }
        return featureClassForClipping;
    }

    private async Task ClipAndAnalyse(string featureClassName, FeatureClass featureClassForClipping)
    {
        FeatureClass inputFeatureClass = _geodatabase.OpenDataset<FeatureClass>(featureClassName);

        string clipFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
        // Without splitting, Analyse reads the clip output directly.
        string outputFeatureClassName = clipFeatureClassName;

        await AnalysisClip.ClipAsync(inputFeatureClass, featureClassForClipping, null, _scratchWorkspace,
            clipFeatureClassName);

        // Point classes fail this test, so they are never split.
        if (MultipartFeaturesTeilen && IsAreaOrPolyline(inputFeatureClass))
        {
            outputFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);

            // The scratch handle is disposed once the split has written its own output class.
            using (FeatureClass clipFeatureClass = _scratchWorkspace.OpenDataset<FeatureClass>(clipFeatureClassName))
            {
                await ManagementFeatures.MultipartToSinglepartAsync(clipFeatureClass, _scratchWorkspace,
                    outputFeatureClassName);
            }
        }

        Analyse(outputFeatureClassName);
    }

    /// <summary>
    /// Groups the clipped rows by their Id field. The first row seen for an Id becomes the object's
    /// main shape. Every later row with that Id is stored as an extra part, and its Id is listed in
    /// _objectParts. Both collections are reset per layer.
    /// </summary>
    private void Analyse(string outputFeatureClassName)
    {
        _dictClippedObjects = new Dictionary<int, ClippedObject>();
        _objectParts = new List<int>();

        using FeatureClass clipFeatureClass = _scratchWorkspace.OpenDataset<FeatureClass>(outputFeatureClassName);
        using FeatureClassDefinition clipFeatClsDef = clipFeatureClass.GetDefinition();

        GeometryType geometryType = clipFeatClsDef.GetShapeType();
        // Points carry no area or length, so their entries hold only the Id.
        bool isAreaOrPolyline = geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;

        // For polylines, and also for points, the length field is looked up. For points that value
        // is never read, because isAreaOrPolyline is false.
        int fieldNumAreaOrLength = geometryType == GeometryType.Polygon
            ? clipFeatClsDef.FindField(clipFeatClsDef.GetAreaField())
            : clipFeatClsDef.FindField(clipFeatClsDef.GetLengthField());

        int fieldNumId = clipFeatClsDef.FindField(_fieldNameId);
        int fieldNumShape = clipFeatClsDef.FindField(clipFeatClsDef.GetShapeField());


        var rowCursor = clipFeatureClass.Search();
        while (rowCursor.MoveNext())
        {
            int idCuttedFeat = Convert.ToInt32(rowCursor.Current[fieldNumId]);

            // Example: clip rows with Ids 7, 7, 9 create entries for 7 and 9; the first row of 7
            // keeps its shape, the second is stored as part 0 of 7, and 7 is listed once in
            // _objectParts.
            if (_dictClippedObjects.ContainsKey(idCuttedFeat))
            {
                ClippedObject clippedObject = _dictClippedObjects[idCuttedFeat];

                // The Contains check keeps each Id listed once, even when an object yields three
                // or more rows.
                if (!_objectParts.Contains(idCuttedFeat))
                    _objectParts.Add(idCuttedFeat);


                // Attributes are copied once, from the first extra row of an Id, and serve as the
                // template for every part that is created later.
                if (!clippedObject.HasDictValues)
                    clippedObject.AddDictValues((Feature)rowCursor.Current, clipFeatClsDef);

                clippedObject.AddPart(Convert.ToDouble(rowCursor.Current[fieldNumAreaOrLength]),
                    rowCursor.Current[fieldNumShape]);
            }
            else
            {
                // The stored area or length is later compared with the input feature's value to
                // decide whether that feature's shape must be replaced.
                if (isAreaOrPolyline)
                    _dictClippedObjects.Add(Convert.ToInt32(rowCursor.Current[fieldNumId]),
                        new ClippedObject()
                        {
                            AreaOrLength = Convert.ToDouble(rowCursor.Current[fieldNumAreaOrLength]),
                            Id = Convert.ToInt32(rowCursor.Current[fieldNumId]),
                            Poly = rowCursor.Current[fieldNumShape]
                        });
                else
                {
                    _dictClippedObjects.Add(Convert.ToInt32(rowCursor.Current[fieldNumId]),
                        new ClippedObject()
                        {
                            Id = Convert.ToInt32(rowCursor.Current[fieldNumId])
                        });
                }
                
            }
        }
    }


    private void Set(string inputFeatureClassName)
    {
        // Display name for the edit operation; the class name is used when no layer name is found.
        FogProLayerNames.GetLayerName(inputFeatureClassName, out string? layerName);

        EditOperation editOperation = new()
            {Name = $"{Properties.Resources.Cut2DLayers_Title}/ {layerName ?? inputFeatureClassName}"};

        FeatureClass inputFeatureClass = _geodatabase.OpenDataset<FeatureClass>(inputFeatureClassName);

        // Runs first, so that updates and deletions of existing features are queued before any
        // extra parts are created in the same operation.
        UpdateAreasAndDeleteObjects(editOperation, inputFeatureClass);

        // Extra parts are only created when splitting was requested, and not when the operation
        // has already been cancelled.
        if (MultipartFeaturesTeilen && IsAreaOrPolyline(inputFeatureClass) && !editOperation.IsCanceled)
            AddAdditionalParts(editOperation, inputFeatureClass);

        // An empty operation is not executed; a failed execution is raised as an exception
        // carrying the edit operation's error message.
        if (!editOperation.IsEmpty && !editOperation.Execute())
            throw new InvalidOperationException(editOperation.ErrorMessage);
    }

    private bool IsAreaOrPolyline(FeatureClass featureClass)
    {
        using FeatureClassDefinition inputFeatureClassDef = featureClass.GetDefinition();
        GeometryType geometryType = inputFeatureClassDef.GetShapeType();
        return geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;
    }

    private void AddAdditionalParts(EditOperation editOperation, FeatureClass inputFeatureClass)
    {
        // Each listed Id already has at least one stored part, because Analyse adds it to
        // _objectParts in the same step as AddPart.
        foreach (int objectId in _objectParts)
        {
            ClippedObject clippedObject = _dictClippedObjects[objectId];
            for (int i = 0; i < clippedObject.CountParts; i++)
            {
                // Each extra part becomes a new feature; for example, object 7 with two extra
                // parts yields two features whose Name gets the suffix _1 and _2.
                editOperation.Create(inputFeatureClass, clippedObject.GetDictValuesForNewObject(i));
            }
        }
    }

    private void UpdateAreasAndDeleteObjects(EditOperation editOperation, FeatureClass inputFeatureClass)
    {
        using FeatureClassDefinition inputFeatureClassDef = inputFeatureClass.GetDefinition();
        // Field indexes are resolved on the input class itself rather than reused from the scratch
        // output.
        int inputFieldNumId = inputFeatureClassDef.FindField(_fieldNameId);
        int inputFieldNumShape = inputFeatureClassDef.FindField(inputFeatureClassDef.GetShapeField());

        GeometryType geometryType = inputFeatureClassDef.GetShapeType();
        bool isAreaOrPolyline = geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;

        int inputFieldNumAreaOrLength = geometryType == GeometryType.Polygon
            ? inputFeatureClassDef.FindField(inputFeatureClassDef.GetAreaField())
            : inputFeatureClassDef.FindField(inputFeatureClassDef.GetLengthField());

        var inputFeatures = inputFeatureClass.Search();
        while (inputFeatures.MoveNext())
        {
            int idInputFeature = Convert.ToInt32(inputFeatures.Current[inputFieldNumId]);

            // A feature whose Id has no row in the clip output has nothing left inside the
            // boundary and is deleted; a point feature with a matching Id is never changed.
            if (_dictClippedObjects.ContainsKey(idInputFeature))
            {
                if (isAreaOrPolyline)
                    if (_dictClippedObjects[idInputFeature].AreaOrLength !=
                        Convert.ToDouble(inputFeatures.Current[inputFieldNumAreaOrLength]))
                    {
                        // The row is disposed right after its modification has been queued.
                        using (Feature inputFeature = (Feature)inputFeatures.Current)
                        {
                            Dictionary<int, object> valuesByFieldIndex = new ()
                            {
                                {
                                    inputFieldNumShape, _dictClippedObjects[idInputFeature].Poly
                                }
                            };
                            editOperation.Modify(inputFeature, valuesByFieldIndex);
                        }
                    }
            }
            else
                editOperation.Delete(inputFeatures.Current);
        }
    }
}
