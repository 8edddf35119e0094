/*
 * Clips selected 2D feature classes of the project geodatabase to the model boundary class and
 * writes the result back into the source classes in place. ExecuteAsync collects the chosen class
 * names, opens a scratch file geodatabase and then, on the ArcGIS worker thread, handles each
 * class in turn: the boundary is optionally shrunk by a negative buffer, the class is clipped into
 * scratch, optionally split into single parts, and the scratch rows are indexed by their Id
 * attribute. Set then edits the source class in one edit operation, deleting rows with no clipped
 * counterpart, replacing changed geometries and adding extra parts as new features. The Id-keyed
 * dictionary and part list are filled by Analyse and read by Set for the same class, so the two
 * calls must stay paired and in that order.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Tools
{
    internal class Cut2DLayersTool
    {
        #region fields
        private FogProProject _project;
        private string _scratchWorkspacePath;
        private Geodatabase _scratchWorkspace;
        private Geodatabase _geodatabase;
        private string _nameClippingFeatureClass = FogProLayerNames.FeatureClassNames[EFeatureClasses.Modellgrenze];
        /// <summary>
        /// Filled by ExecuteAsync in a fixed order from the layer flags; InternalExecute processes
        /// the classes in that order.
        /// </summary>
        private List<string> _inputLayers = new List<string>();
        internal static string _fieldNameShapeArea = "Shape_Area";
        internal static string _fieldNameId = "Id";
        #endregion fields

        #region properties
        private string OperationName { get { return Properties.Resources.Cut2DLayers_Title; } }

        public bool Layer2dAbflusshindernis { get; set; }
        public bool LayerBruchkante { get; set; }
        public bool LayerStrassenablauf { get; set; }
        public bool LayerGelaendeaenderung { get; set; }
        public bool LayerDetailgebiet { get; set; }
        /// <summary>
        /// Only takes effect when AbstandZuAusschneidegrenzen also has a value.
        /// </summary>
        public bool SchneidenMitAbstand { get; set; }
        /// <summary>
        /// When set, clipped polygons and polylines are split into single parts and every part
        /// beyond the first becomes a new feature; other geometry types are not split.
        /// </summary>
        public bool MultipartFeaturesTeilen { get; set; }
        public double? AbstandZuAusschneidegrenzen { get; set; }
        #endregion properties

        #region constructor
        public Cut2DLayersTool(FogProProject project)
        {
            this._project = project;
            this._geodatabase = project.EsriGeodatabase;
        }
        #endregion constructor

        #region public methods

        public async Task ExecuteAsync()
        {
            if (Layer2dAbflusshindernis) { _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Abflusshindernis2D]); }
            if (LayerBruchkante) { _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Bruchkante]); }
            if (LayerStrassenablauf) { _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Strassenablauf]); }
            if (LayerGelaendeaenderung) { _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Gelaendeaenderung]); }
            if (LayerDetailgebiet) { _inputLayers.Add(FogProLayerNames.FeatureClassNames[EFeatureClasses.Detailgebiet]); }

            int countFeatureClassesToProcess = _inputLayers.Count;

            using RootProgressor mainProgressor = new RootProgressor(OperationName, false);
            // One share of the progress bar per selected class; with no class selected the loop in
            // InternalExecute does nothing, though the boundary class is still opened.
            mainProgressor.PrepareSimpleTaskSharing(countFeatureClassesToProcess);
            await InitScratchWorkspace();

            // Run<Task> yields a Task<Task>: the outer await returns the inner task and the second
            // await waits until InternalExecute has really finished, not just until its first
            // await.
            await await Proxies.QueuedTaskProxy.Run<Task>(async () =>
            {
                await InternalExecute(mainProgressor);
            }, mainProgressor, TaskCreationOptions.None);
        }
        #endregion public methods

        #region private methods

        private async Task InitScratchWorkspace()
        {
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // Core data objects such as Geodatabase are created on the QueuedTask thread, as
                // the ArcGIS Pro SDK requires.
                _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
            }, TaskCreationOptions.None);
        }

        private async Task InternalExecute(IFogProProgressor p)
        {
            var featureClassForClipping = await GetFeatureClassForClipping();

            foreach (var featureClassName in _inputLayers)
            {
                var progressorChild = p.GetNextChild();
                // Two steps per class: one before clipping and analysing, one before writing back.
                progressorChild.PrepareOwnTask(2L);
                progressorChild.Step();
                await ClipAndAnalyse(featureClassName, featureClassForClipping);
                progressorChild.Step();
                // Set opens datasets and runs an edit operation, so it is queued on the QueuedTask
                // thread.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    Set(featureClassName);
                }, TaskCreationOptions.None);
            }
        }

        private async Task<FeatureClass> GetFeatureClassForClipping()
        {
            var featureClassForClipping = _geodatabase.OpenDataset<FeatureClass>(_nameClippingFeatureClass);
            if (SchneidenMitAbstand)
            {
                if (AbstandZuAusschneidegrenzen.HasValue)
                {
                    // The distance is negated so the buffer shrinks the boundary polygon: a
                    // distance of 5 gives a buffer of -5, keeping clipped features 5 units inside
                    // the boundary.
                    double bufferDistance = AbstandZuAusschneidegrenzen.HasValue ? -1 * AbstandZuAusschneidegrenzen.Value : 0;
                    string bufferFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
                    featureClassForClipping = await AnalysisProximity.GetBufferAsync(featureClassForClipping, bufferDistance, _scratchWorkspace, bufferFeatureClassName);
                }
            }
            return featureClassForClipping;
        }

        private async Task ClipAndAnalyse(string featureClassName, FeatureClass featureClassForClipping)
        {
            var inputFeatureClass = _geodatabase.OpenDataset<FeatureClass>(featureClassName);
            string clipFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);

            // Stays the clip output unless the multipart split below writes a further scratch
            // class.
            string outputFeatureClassName = clipFeatureClassName;


            await AnalysisClip.ClipAsync(inputFeatureClass, featureClassForClipping, null, _scratchWorkspace, clipFeatureClassName);

            if (MultipartFeaturesTeilen)
            {
                if (IsAreaOrPolyline(inputFeatureClass))
                {
                    outputFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);

                    // Disposed when the enclosing if block ends, after the split has read it.
                    using var clipFeatureClass = _scratchWorkspace.OpenDataset<FeatureClass>(clipFeatureClassName);

                    await ManagementFeatures.MultipartToSinglepartAsync(clipFeatureClass, _scratchWorkspace, outputFeatureClassName);
                }
            }

            Analyse(outputFeatureClassName);
        }

        /// <summary>
        /// Ids that have more than one clipped row, in the order first seen; AddAdditionalParts
        /// creates new features only for these.
        /// </summary>
        List<int> _objectParts;
        /// <summary>
        /// Clipped result per Id; rebuilt by each Analyse call and read by Set for the same class.
        /// </summary>
        Dictionary<int, ClippedObject> _dictClippedObjects;

        /// <summary>
        /// Reads the scratch result row by row and groups rows by Id, so Set can tell which source
        /// features were removed, changed or split.
        /// </summary>
        private void Analyse(string outputFeatureClassName)
        {
            _dictClippedObjects = new Dictionary<int, ClippedObject>();
            _objectParts = new List<int>();

            using FeatureClass outputFeatureClass = _scratchWorkspace.OpenDataset<FeatureClass>(outputFeatureClassName);

            FeatureClassDefinition definition = outputFeatureClass.GetDefinition();
            GeometryType geometryType = definition.GetShapeType();
            bool isAreaOrPolyline = geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;
            // Polygons compare by area, polylines by length; for other types this index is not
            // read when a row is first stored.
            int indexAreaOrLength = geometryType == GeometryType.Polygon ? definition.FindField(definition.GetAreaField()) : definition.FindField(definition.GetLengthField());
            int indexId = definition.FindField(_fieldNameId);
            int indexPolygon = definition.FindField(definition.GetShapeField());

            using RowCursor cursor = outputFeatureClass.Search(null, true);
            while (cursor.MoveNext())
            {
                // The scratch output has its own ObjectIDs, so the Id attribute carried over by
                // the clip links its rows back to the source features.
                int id = Convert.ToInt32(cursor.Current[indexId]);

                // The first row for an Id becomes the object's main geometry. Every later row with
                // the same Id is an extra part, which is recorded in _objectParts and added as a
                // new feature later.
                if (_dictClippedObjects.ContainsKey(id))
                {
                    ClippedObject clippedObject = _dictClippedObjects[id];
                    if (!_objectParts.Contains(id))
                    {
                        _objectParts.Add(id);
                    }
                    // Attribute values for new features are captured only once per Id, from its
                    // first extra-part row.
                    if (!clippedObject.HasDictValues)
                    {
                        clippedObject.AddDictValues((Feature)cursor.Current, definition);
                    }
                    clippedObject.AddPart(Convert.ToDouble(cursor.Current[indexAreaOrLength]), cursor.Current[indexPolygon]);
                }
                else
                {
                    if (isAreaOrPolyline)
                    {
                        // The first row for an Id is the main part: for example a polygon split
                        // into parts of 60 and 15 stores the 60 part here, and the 15 part arrives
                        // later through AddPart.
                        _dictClippedObjects.Add(Convert.ToInt32(cursor.Current[indexId]), new ClippedObject() { AreaOrLength = Convert.ToDouble(cursor.Current[indexAreaOrLength]), Id = Convert.ToInt32(cursor.Current[indexId]), Poly = cursor.Current[indexPolygon] });
                    }
                    else
                    {
                        // Non-area, non-line features only record that the Id survived the clip,
                        // so Set keeps them unchanged.
                        _dictClippedObjects.Add(Convert.ToInt32(cursor.Current[indexId]), new ClippedObject() { Id = Convert.ToInt32(cursor.Current[indexId]) });
                    }
                }
            }
        }

        private void Set(string inputFeatureClassName)
        {
            string name;
            // The layer name may be null, in which case the class name is used in the edit
            // operation title.
            FogProLayerNames.GetLayerName(inputFeatureClassName, out name);

            EditOperation editOperation = new EditOperation()
            {
                Name = Properties.Resources.Cut2DLayers_Title + "/ " + (name ?? inputFeatureClassName)
            };

            using var inputFeatureClass = _geodatabase.OpenDataset<FeatureClass>(inputFeatureClassName);

            // Only queues a callback; the rows are read and edited when Execute runs.
            UpdateAreasAndDeleteObjects(editOperation, inputFeatureClass);

            if (MultipartFeaturesTeilen)
            {
                // A callback abort marks the operation as canceled, and then no new parts are
                // queued.
                if ((IsAreaOrPolyline(inputFeatureClass)) && (!editOperation.IsCanceled))
                {
                    AddAdditionalParts(editOperation, inputFeatureClass);
                }
            }

            // An operation with nothing queued is skipped; a failed Execute surfaces its error
            // message as an exception.
            if (!editOperation.IsEmpty && !editOperation.Execute())
            {
                throw new InvalidOperationException(editOperation.ErrorMessage);
            }
        }

        private bool IsAreaOrPolyline(FeatureClass featureClass)
        {
            FeatureClassDefinition definition = featureClass.GetDefinition();
            GeometryType geometryType = definition.GetShapeType();
            return geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;
        }

        private void AddAdditionalParts(EditOperation editOperation, FeatureClass inputFeatureClass)
        {
            foreach (var objectId in _objectParts)
            {
                var clippedObject = _dictClippedObjects[objectId];
                for (int i = 0; i < clippedObject.CountParts; i++)
                {
                    // One new feature per extra part, built from the captured attribute values and
                    // part i.
                    editOperation.Create(inputFeatureClass, clippedObject.GetDictValuesForNewObject(i));
                }
            }
        }

        private void UpdateAreasAndDeleteObjects(EditOperation editOperation, FeatureClass inputFeatureClass)
        {
            FeatureClassDefinition definition = inputFeatureClass.GetDefinition();
            int indexId = definition.FindField(_fieldNameId);
            int indexPolygon = definition.FindField(definition.GetShapeField());

            GeometryType geometryType = definition.GetShapeType();
            bool isAreaOrPolyline = geometryType == GeometryType.Polygon || geometryType == GeometryType.Polyline;
            int indexAreaOrLength = geometryType == GeometryType.Polygon ? definition.FindField(definition.GetAreaField()) : definition.FindField(definition.GetLengthField());

            // The callback runs inside Execute and is registered against inputFeatureClass, so its
            // edits belong to this operation and can be undone together.
            editOperation.Callback((context) =>
            {
                try
                {
                    using RowCursor cursor = inputFeatureClass.Search(null, false);
                    // A non-recycling cursor is used because rows are changed and stored while
                    // iterating.
                    while (cursor.MoveNext())
                    {
                        int id = Convert.ToInt32(cursor.Current[indexId]);

                        if (_dictClippedObjects.ContainsKey(id))
                        {
                            // A geometry is replaced only when the clipped area or length differs:
                            // a source polygon of area 100 whose main clipped part has area 60
                            // gets the clipped shape, while a polygon lying fully inside keeps
                            // area 100 and is left untouched.
                            if (isAreaOrPolyline && (_dictClippedObjects[id].AreaOrLength != Convert.ToDouble(cursor.Current[indexAreaOrLength])))
                            {
                                using Feature feature = (Feature)cursor.Current;
                                // Invalidated before and after storing so that both the old and
                                // the new shape are redrawn.
                                context.Invalidate(feature);
                                cursor.Current[indexPolygon] = _dictClippedObjects[id].Poly;
                                feature.Store();
                                context.Invalidate(feature);
                            }
                        }
                        else
                        {
                            // No clipped row carries this Id, so the feature lies wholly outside
                            // the clipping boundary and is deleted.
                            context.Invalidate(cursor.Current);
                            cursor.Current.Delete();
                        }
                    }
                }
                catch
                {
                    // Any failure aborts the whole edit operation before the exception propagates,
                    // so no partial edits are applied.
                    editOperation.Abort();
                    throw;
                }
            }, inputFeatureClass);
        }
        #endregion private methods
    }
}
