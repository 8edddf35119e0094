/*
 * Links the project's network data objects to an ArcGIS Pro map. It finds the map's feature layers
 * that come from the project geodatabase and keys them by data object class name. That lookup is
 * then used to read, set, clear, flash and zoom to selections. Project ids from the ExtranSystem
 * are matched against each layer's Id attribute, and ArcGIS object IDs are fetched only where a
 * SelectionSet or the object dialog needs them. Async members run their layer and map-view calls
 * inside QueuedTask.Run, and a few synchronous wrappers block on those tasks. Many editor
 * interface members are empty or return fixed values, and raster display is handed to a
 * RasterLayerLoader.
 */
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Alteration;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Rendering.ColorEncodings;
using Extran.Data.DataObjects;
using FogProModule.Common;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project.ObjectDialog;
using Evdania.Base.Windows.Messenger;
using Evdania.Business.Framework;
using Evdania.Data.Extran;
using Evdania.Extran.Data;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Data.ExtranIO;
using Evdania.Extran.Data.ExtranIoConcepts;
using Evdania.Extran.Database;
using Evdania.Gis.Base;
using Evdania.Gis.Interfaces;
using Evdania.Gis.Interfaces.Proxies.InternalProxies;
using Evdania.Gis.Services;
using Evdania.Gis.Services.EntityExtension;
using Evdania.Gui.Controls;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;
using Evdania.HE_Editor.Core.Properties;
using Evdania.HE_Editor.Core.Windows.ViewModels;
using Evdania.IO.Logger;
using Evdania.UiState;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;


namespace FogProModule.Project;

internal partial class FogProMap : IFilterTabelle, INetzansichtOwner, IEvdaniaSucheInNetzansicht, INetzansichtGruppe, INetzansichtULF,
    IFrmEditorMain, IAcad_GetCoords, IGoDia_GetCoords, IGetClickCoords, INetzansichtOwnerEditorEinstellungen, IEvdaniaShowObjDialog,IRasterView
{
    private readonly Map _esriMap;
    /// <summary>
    /// Compared with each feature class's datastore path to decide whether a layer belongs to this
    /// project's geodatabase.
    /// </summary>
    private readonly Uri _geodatabasePath;

  
    
    /// <summary>
    /// Keys are the dataset name with "DO" appended, so the feature class "Schacht" is stored under
    /// "SchachtDO", matching data object type names. The lookup is built once in the constructor,
    /// so layers added to the map later are not in it.
    /// </summary>
    private readonly Dictionary<string, FeatureLayer> _featureLayerByClassName;
    private readonly FogProProject _project;
    private readonly RasterLayerLoader _rasterLayerLoader;
    /// <summary>
    /// Read through the project on every access, so a replaced project system is picked up without
    /// rebuilding this map.
    /// </summary>
    private ExtranSystem ExtranSystem => _project.ExtranSystem;
    private ArcGIS.Core.Geometry.SpatialReference SpatialReference => _project.SpatialReference;
    public Map EsriMap => _esriMap;

    public FogProMap(Map map, FogProProject project)
    {
        // _esriMap and _geodatabasePath must be assigned before GetCurrentFogProFeatureLayers
        // runs, because that method enumerates the map and compares datastores with the path.
        _esriMap = map;
        _geodatabasePath = new Uri(project.DatabasePath);
        _featureLayerByClassName = GetCurrentFogProFeatureLayers();
        _project = project;
        _rasterLayerLoader = new RasterLayerLoader(project);
    }

    public async Task ResetMapSpatialReference()
    {
        // Reapplies the map's current spatial reference on the ArcGIS main thread; no other value
        // is set.
        await QueuedTask.Run(() =>
                             {
                                 _esriMap.SetSpatialReference(_esriMap.SpatialReference);
                             }
                            );
    }

    /// <summary>
    /// Collects the Name values of the selected features in the layer keyed by T's type name and
    /// turns them into a grid filter. With no selection, or no layer for T, it shows a message and
    /// returns an empty string.
    /// </summary>
    public string SelectionAsFilter<T>() where T : BusinessEntity
    {
        var idlist = GetSelectionForType(typeof(T));
        var ausdruck = string.Empty;
        if (idlist.Count > 0)
        {
            ausdruck = HelperClass.GetGridFilterAusdruck(idlist, "Name");
        }
        else
        {
            MessageBox.Show("Keine Auswahl vorhanden.");
        }

        return ausdruck;
    }

    /// <summary>
    /// Unlike the generic overload, this one stays silent on an empty selection. The values are
    /// always read from the Name field; filterProperty only names the column in the filter
    /// expression.
    /// </summary>
    public string SelectionAsFilter(string className, string filterProperty = "Name")
    {
        var type = BaseEntity.GetType(className);
        var idlist = GetSelectionForType(type);
        var ausdruck = string.Empty;
        if (idlist.Count > 0)
        {
            ausdruck = HelperClass.GetGridFilterAusdruck(idlist, filterProperty);
        }

        return ausdruck;
    }

    public bool CanFilter(string className)
    {
        return _featureLayerByClassName.ContainsKey(className);
    }

    /// <summary>
    /// Blocks the caller until the queued selection read has finished; GetResult rethrows the
    /// original exception rather than an AggregateException.
    /// </summary>
    public List<int> SelectionAsIdList(string className)
    {
        return Task.Run(async () => await SelectionAsIdListAsync(className)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Reads the Id attribute of every selected feature in the class's layer; an unknown class name
    /// gives an empty list.
    /// </summary>
    public async Task<List<int>> SelectionAsIdListAsync(string className)
    {
        List<int>? result = null;
        await QueuedTask.Run(() =>
                             {
                                 result = GetSelectionForFieldByType(className, "Id");
                             }
                            );
        return result;
    }

    private List<int> GetSelectionForFieldByType(string className, string field)
    {
        var selectionIdList = new List<int>();
        if (!_featureLayerByClassName.ContainsKey(className))
        {
            return selectionIdList;
        }

        var layer = _featureLayerByClassName[className];
        // The selection and its recycling cursor are disposed when the method leaves, so values
        // are copied out as they are read.
        using var selection = layer.GetSelection();
        using (var cursor = selection.Search(null, true))
        {
            while (cursor.MoveNext())
            {
                selectionIdList.Add(Convert.ToInt32(cursor.Current[field]));
            }

            return selectionIdList;
        }
    }

    /// <summary>
    /// Adds the given objects to each layer's existing selection. Only objects implementing
    /// IGeometrieObjekt whose class name has a layer are grouped; the rest are skipped.
    /// </summary>
    public async Task SelectElements(List<ModellObjektDO> listElems)
    {
        var idsByLayer = new Dictionary<FeatureLayer, List<int>>();
        foreach (var item in listElems)
        {
            if (item is IGeometrieObjekt && _featureLayerByClassName.TryGetValue(item.GetClassName(), out var lyr))
            {
                // A list is created only when an id is about to be added, so every layer key that
                // reaches the query has at least one id.
                if (!idsByLayer.ContainsKey(lyr))
                {
                    idsByLayer.Add(lyr, new List<int>());
                }

                idsByLayer[lyr].Add(item.Id);
            }
        }

        await QueuedTask.Run(() =>
                             {
                                 foreach (var layer in idsByLayer.Keys)
                                 {
                                     var where = new StringBuilder();
                                     var idsForLayer = idsByLayer[layer];
                                     // The last id in the list ends the clause without a trailing
                                     // OR. For ids 4, 7 and 9 the clause is "Id = 4 OR Id = 7 OR
                                     // Id = 9".
                                     var lastId = idsForLayer.Count > 0 ? idsForLayer[^1] : -1;
                                     foreach (var id in idsForLayer)
                                     {
                                         if (id == lastId)
                                         {
                                             where.Append($"Id = {id}");
                                         }
                                         else
                                         {
                                             where.Append($"Id = {id} OR ");
                                         }
                                     }

                                     var qf = new QueryFilter { WhereClause = where.ToString() };

                                     // Add keeps features that were already selected, so repeated
                                     // calls widen the selection.
                                     layer.Select(qf, SelectionCombinationMethod.Add);
                                 }
                             }
                            );
    }

    public bool ExistsSelection => SelectionExists();

    public bool SelectionExistsForType(string className)
    {
        return _featureLayerByClassName.ContainsKey(className) && _featureLayerByClassName[className].SelectionCount > 0;
    }

    /// <summary>
    /// True when at least one of the listed classes has a selected feature; an empty argument list
    /// gives false.
    /// </summary>
    public bool SelectionExistsForTypes(params string[] classNames)
    {
        var result = false;
        foreach (var className in classNames)
        {
            result |= SelectionExistsForType(className);
        }

        return result;
    }

    /// <summary>
    /// Fills ListeGefundenerNetzobjekte2 with every feature whose Name starts with the search text,
    /// ignoring case. The list is replaced on each call, and the layers are found afresh from the
    /// map rather than taken from the stored lookup.
    /// </summary>
    public async Task DoSearchAndSelectInNetzansicht(string suchString)
    {
        await QueuedTask.Run(() =>
                             {
                                 ListeGefundenerNetzobjekte2 = new List<GefundenesNetzobjekt>();
                                 var objects = GetCurrentFogProFeatureLayers();
                                 foreach (var (name, layer) in objects)
                                 {
                                     // The pattern uses § as the escape character, so "R_1"
                                     // becomes "UPPER(Name) LIKE 'R§_1%' ESCAPE '§'" and the
                                     // underscore matches itself instead of any single character.
                                     var qf = new QueryFilter
                                              {
                                                  WhereClause =
                                                      $"UPPER({"Name"}) LIKE '{EscapeForLike(suchString.ToUpper())}%' ESCAPE '{'§'}'",
                                              };
                                     using (var cursor =
                                            layer.Search(qf))
                                     {
                                         var idField = "Id";
                                         while (cursor.MoveNext())
                                         {
                                             if (cursor.Current is Feature feature)
                                             {
                                                 var found = new GefundenesNetzobjekt((string)feature["Name"], layer.Name)
                                                             {
                                                                 Id = (int)feature[idField],
                                                                 className = name,
                                                             };
                                                 var shape = feature.GetShape();
                                                 // Features found by name but lacking a drawable
                                                 // shape are marked so that callers can avoid zooming
                                                 // to them.
                                                 if (shape == null || shape.IsEmpty)
                                                 {
                                                     found.hasGeometry = false;
                                                 }

                                                 ListeGefundenerNetzobjekte2.Add(found);
                                             }
                                         }
                                     }
                                 }
                             }
                            );
    }

    /// <summary>
    /// Resolves the project object by id and uses the name of its runtime type as the layer key. It
    /// returns null when the id is unknown, the object is not an IGeometrieObjekt, or its class has
    /// no layer.
    /// </summary>
    private FeatureLayer? GetFeatureLayerForObject(int extranSystemId)
    {
        var elem = _project.ExtranSystem.GetById<IGeometrieObjekt>(extranSystemId);
        if (elem == null)
        {
            return null;
        }

        var className = elem.GetType().Name;
        if (!_featureLayerByClassName.TryGetValue(className, out var featureLayer))
        {
            return null;
        }

        return featureLayer;
    }

    /// <summary>
    /// Builds the extent to zoom to for one feature. A point gets a fixed border of 75 map units on
    /// each side, so a point at (1000, 2000) gives the box 925–1075 by 1925–2075. Other shapes are
    /// enlarged by 10 % about their centre, so a width of 100 becomes 110.
    /// </summary>
    private Envelope? GetEnvelopeById(FeatureLayer layer, int objId, string idField = "Id")
    {
        var qf = new QueryFilter { WhereClause = $"{idField} = {objId}" };
        var extent = layer.GetEnvelope(qf);
        if (extent == null)
        {
            return null;
        }

        using (var featureClass = layer.GetOriginFeatureClass())
        {
            using var definition = featureClass.GetDefinition();
            if (definition.GetShapeType() == GeometryType.Point)
            {
                extent = new EnvelopeBuilder(new Coordinate2D(extent.XMin - 75, extent.YMin - 75),
                                             new Coordinate2D(extent.XMax + 75, extent.YMax + 75),
                                             extent.SpatialReference)
                              .ToGeometry();
            }
            else
            {
                extent = extent.Expand(1.1, 1.1, true);
            }

            return extent;
        }
    }

    /// <summary>
    /// Looks up the feature by its Id attribute in the origin feature class and wraps the matching
    /// object IDs in a SelectionSet for this layer. Any failure is shown and logged, and null is
    /// returned.
    /// </summary>
    private SelectionSet? IdToSelectionSet(FeatureLayer layer, int objId, string idField = "Id")
    {
        try
        {
            var qf = new QueryFilter { WhereClause = $"{idField} = {objId}" };
            using var fc = layer.GetOriginFeatureClass();
            var selectedObjects = fc.Select(qf);
            return SelectionSet.FromDictionary(new Dictionary<FeatureLayer, List<long>>
                                               {
                                                   [layer] = selectedObjects.GetObjectIDs().ToList()
                                               }
                                              );
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
            Evdania.IO.Logger.Log.Message(e);
        }

        return null;
    }

    /// <summary>
    /// Flashes the feature in the active view without changing the selection; nothing flashes when
    /// no SelectionSet could be built.
    /// </summary>
    public async Task FlashObject(int extranSystemId)
    {
        await QueuedTask.Run(() =>
                             {
                                 var layer = GetFeatureLayerForObject(extranSystemId);
                                 var selectionSet = IdToSelectionSet(layer!, extranSystemId);
                                 if (selectionSet != null)
                                 {
                                     MapView.Active.FlashFeature(selectionSet);
                                 }
                             }
                            );
    }

    /// <summary>
    /// Replaces the selection in the object's layer with the single feature whose Id matches.
    /// objName and objTyp do not take part in the lookup.
    /// </summary>
    public async Task SelectObject(string objName, string objTyp, int id)
    {
        try
        {
            await QueuedTask.Run(() =>
                                 {
                                     var elem = ExtranSystem.GetById<IGeometrieObjekt>(id);
                                     if (elem != null)
                                     {
                                         var className = elem.GetType().Name;
                                         if (_featureLayerByClassName.ContainsKey(className))
                                         {
                                             var layer = _featureLayerByClassName[className];
                                             var qf = new QueryFilter { WhereClause = $"Id = {id}" };
                                             layer.Select(qf);
                                         }
                                     }
                                 }
                                );
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
            Evdania.IO.Logger.Log.Message(e);
        }
    }

    public async Task Deselect(string className, List<long> oids)
    {
        // An empty list returns early, before a queued task starts or an "IN ()" clause is built.
        if (!oids.Any())
        {
            return;
        }

        await QueuedTask.Run(() =>
                             {
                                 if (_featureLayerByClassName.TryGetValue(className, out var layer))
                                 {
                                     using (var featureClass = layer.GetOriginFeatureClass())
                                     {
                                         using (FeatureClassDefinition featureClassDefinition =
                                                featureClass.GetDefinition())
                                         {
                                             // The clause is built on the feature class's object
                                             // ID field, so oids must be ArcGIS object IDs, not
                                             // project Id values.
                                             var objectIdField = featureClassDefinition.GetObjectIDField();
                                             var qf = new QueryFilter
                                                      {
                                                          WhereClause = objectIdField + " IN (" +
                                                                        QueryHelper.CreateCommaSeparatedList(oids) + ")",
                                                      };
                                             layer.Select(qf, SelectionCombinationMethod.Subtract);
                                         }
                                     }
                                 }
                             }
                            );
    }

    /// <summary>
    /// Removes the features matching the filter from the current selection; an unknown class name
    /// does nothing.
    /// </summary>
    public async Task Deselect(string className, QueryFilter filter)
    {
        await QueuedTask.Run(() =>
                             {
                                 if (_featureLayerByClassName.TryGetValue(className, out var layer))
                                 {
                                     layer.Select(filter, SelectionCombinationMethod.Subtract);
                                 }
                             }
                            );
    }

    /// <summary>
    /// Clears only the layers in the stored lookup; other layers in the map keep their selection.
    /// </summary>
    public async Task ClearSelection()
    {
        await QueuedTask.Run(() =>
                             {
                                 foreach (var layer in _featureLayerByClassName.Values)
                                 {
                                     layer.ClearSelection();
                                 }
                             }
                            );
    }

    public async Task ClearSelection(string className)
    {
        await QueuedTask.Run(() =>
                             {
                                 if (_featureLayerByClassName.TryGetValue(className, out var layer))
                                 {
                                     layer.ClearSelection();
                                 }
                             }
                            );
    }

    /// <summary>
    /// Zooms to the padded extent first and flashes afterwards, so the flash is visible in the new
    /// extent. Objects without a layer are silently ignored.
    /// </summary>
    public async Task DoZoomToObj(string objName, string className, int extranSystemId)
    {
        try
        {
            await QueuedTask.Run(() =>
                                 {
                                     var layer = GetFeatureLayerForObject(extranSystemId);
                                     if (layer == null)
                                     {
                                         return;
                                     }

                                     var selectionSet = IdToSelectionSet(layer, extranSystemId);
                                     var extent = GetEnvelopeById(layer, extranSystemId);
                                     if (extent != null)
                                     {
                                         MapView.Active.ZoomTo(extent);
                                     }

                                     if (selectionSet != null)
                                     {
                                         MapView.Active.FlashFeature(selectionSet);
                                     }
                                 }
                                );
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
            Evdania.IO.Logger.Log.Message(e);
        }
    }

    /// <summary>
    /// Always false.
    /// </summary>
    public bool DoSelectDuringGoToElement { get => false; }
    public List<GefundenesNetzobjekt> ListeGefundenerNetzobjekte2 { get; set; }
    public float GeheZuDocScale { get; set; }
    public bool HasDocScale { get; set; }
    public Form? CurrentForm { get; set; }
    public bool SaveSelection { get; set; }

    /// <summary>
    /// Throws KeyNotFoundException for a class without a layer; CanFilter can be checked first.
    /// </summary>
    public FeatureLayer GetFeatureLayerByClassName(string className)
    {
        return _featureLayerByClassName[className];
    }

    private bool SelectionExists()
    {
        return _featureLayerByClassName.Any(l => l.Value.SelectionCount > 0);
    }

    private List<string> GetSelectionForType(Type type)
    {
        // Blocks on the queued read; .Result wraps any failure in an AggregateException.
        return Task.Run(async () => await GetSelectionForTypeAsync(type)).Result;
    }

    /// <summary>
    /// Returns the Name value of each selected feature in the layer keyed by the type's name, or an
    /// empty list when that class has no layer.
    /// </summary>
    private async Task<List<string>> GetSelectionForTypeAsync(Type type)
    {
        var className = type.Name;
        var result = new List<string>();
        if (!_featureLayerByClassName.ContainsKey(className))
        {
            return result;
        }

        var layer = _featureLayerByClassName[className];
        await QueuedTask.Run(() =>
                             {
                                 using (var selection = layer.GetSelection())
                                 {
                                     using (var cursor = selection.Search(null, true))
                                     {
                                         while (cursor.MoveNext())
                                         {
                                             var value = Convert.ToString(cursor.Current["Name"])!;
                                             result.Add(value);
                                         }

                                         return;
                                     }
                                 }
                             }
                            );

        return result;
    }

    /// <summary>
    /// Searches all layers, including those inside group layers, and takes the first one with that
    /// name. If that first match is not a feature layer the result is null, even when a later layer
    /// with the same name is one.
    /// </summary>
    public FeatureLayer? GetFeatureLayerByName(string layerName)
    {
        return _esriMap.GetLayersAsFlattenedList().FirstOrDefault(fl => fl.Name == layerName) as FeatureLayer;
    }

    /// <summary>
    /// Keeps only feature layers whose feature class lives in the project geodatabase. Layers
    /// without a feature class, and the "Zuordnungslinie" dataset, are skipped. When two layers
    /// share a dataset, the later one in the flattened list replaces the earlier.
    /// </summary>
    public Dictionary<string, FeatureLayer> GetCurrentFogProFeatureLayers()
    {
        var result = new Dictionary<string, FeatureLayer>();
        foreach (var lyr in _esriMap.GetLayersAsFlattenedList())
        {
            if (lyr is FeatureLayer layer)
            {
                using (var fc = layer.GetOriginFeatureClass())
                {
                    if (fc == null)
                    {
                        continue;
                    }

                    using (var ds = fc.GetDatastore())
                    {
                        if (ds != null &&
                            ds.GetPath() == _geodatabasePath)
                        {
                            var datasetName = fc.GetName();
                            if (datasetName == "Zuordnungslinie")
                            {
                                continue;
                            }

                            var className = $"{datasetName}DO";
                            result[className] = layer;
                        }
                    }
                }
            }
        }

        return result;
    }

    public List<FeatureLayer> GetFeatureLayersForResultCurve()
    {
        _project.FogProMap.GetCurrentFogProFeatureLayers();
        // Every one of these twelve classes must have a layer; a missing one makes the indexer
        // throw KeyNotFoundException.
        return new List<FeatureLayer>
               {
                   _featureLayerByClassName["SchachtDO"],
                   _featureLayerByClassName["AuslassDO"],
                   _featureLayerByClassName["SpeicherschachtDO"],
                   _featureLayerByClassName["VersickerungselementDO"],
                   _featureLayerByClassName["RohrDO"],
                   _featureLayerByClassName["WehrDO"],
                   _featureLayerByClassName["SchieberDO"],
                   _featureLayerByClassName["PumpeDO"],
                   _featureLayerByClassName["QReglerDO"],
                   _featureLayerByClassName["HReglerDO"],
                   _featureLayerByClassName["GrundSeitenauslassDO"],
                   _featureLayerByClassName["AussengebietDO"],
               };
    }

    /// <summary>
    /// Returns the selected feature from the node layers and resolves it in the project system; -1
    /// is passed on to GetById when nothing is selected.
    /// </summary>
    public async Task<EvdaniaObjektDO?> GetSelectedNode()
    {
        var id = await GetSelectedId(GetNodeClassNames());
        return ExtranSystem.GetById(id) as EvdaniaObjektDO;
    }

    /// <summary>
    /// Walks the classes in list order and overwrites id each time a layer has a selection. The
    /// result is therefore the first feature of the last class in the list with a non-empty
    /// selection, or -1 when none has one.
    /// </summary>
    private async Task<int> GetSelectedId(List<string> classNames)
    {
        var id = -1;
        await QueuedTask.Run(() =>
                             {
                                 foreach (var className in classNames)
                                 {
                                     if (_featureLayerByClassName.ContainsKey(className))
                                     {
                                         var selection = _featureLayerByClassName[className].GetSelection();
                                         if (selection.GetCount() != 0)
                                         {
                                             var cursor = selection.Search(null, true);
                                             cursor.MoveNext();
                                             id = (int)cursor.Current["Id"];
                                         }
                                     }
                                 }
                             }
                            );

        return id;
    }

    public async Task<HashSet<int>> GetSelectedNodeIds()
    {
        return await GetSelectedIds(GetNodeClassNames());
    }

    public async Task<HashSet<int>> GetSelectedLinkIds()
    {
        return await GetSelectedIds(GetLinkClassNames());
    }

    /// <summary>
    /// Unions the Id values of all selected features across the given classes; the HashSet drops
    /// duplicates, and classes without a layer are skipped.
    /// </summary>
    public async Task<HashSet<int>> GetSelectedIds(List<string> classNames)
    {
        var ids = new HashSet<int>();
        await QueuedTask.Run(() =>
                             {
                                 foreach (var className in classNames)
                                 {
                                     if (_featureLayerByClassName.ContainsKey(className))
                                     {
                                         var selection = _featureLayerByClassName[className].GetSelection();
                                         if (selection.GetCount() != 0)
                                         {
                                             var cursor = selection.Search(null, true);
                                             while (cursor.MoveNext())
                                             {
                                                 var id = (int)cursor.Current["Id"];
                                                 ids.Add(id);
                                             }
                                         }
                                     }
                                 }
                             }
                            );

        return ids;
    }

    /// <summary>
    /// Sums the selection counts of every layer whose data object type can be assigned to T. It is
    /// true only when that total is exactly one: counts 1 and 0 give true, counts 1 and 1 give
    /// false.
    /// </summary>
    public bool IsSingleLinkSelected<T>()
    {
        long count = 0;
        var dataObjectsAssembly = GetDataObjectsAssembly();

        foreach (var name in _featureLayerByClassName.Keys)
        {
            // Class names map to types through the namespace of the data objects assembly; a name
            // with no such type is skipped.
            var type = dataObjectsAssembly.GetType($"Evdania.Extran.Data.DataObjects.{name}");
            if (type != null && type.IsAssignableTo(typeof(T)))
            {
                var featureLayer = _featureLayerByClassName[name];
                count += featureLayer.SelectionCount;
            }
        }

        return count == 1;
    }

    /// <summary>
    /// The assembly holding SchachtDO is where layer class names are resolved to data object types.
    /// </summary>
    private Assembly GetDataObjectsAssembly()
    {
        return Assembly.GetAssembly(typeof(SchachtDO))!;
    }

    /// <summary>
    /// Builds the list of class names whose types derive from T, then uses GetSelectedId, so the
    /// last matching class with a selection wins.
    /// </summary>
    public async Task<EvdaniaObjektDO?> GetSelectedElement<T>() where T : EvdaniaObjektDO
    {
        var classNames = new List<string>();
        var dataObjectsAssembly = GetDataObjectsAssembly();
        foreach (var name in _featureLayerByClassName.Keys)
        {
            var type = dataObjectsAssembly.GetType($"Evdania.Extran.Data.DataObjects.{name}");
            if (type != null && type.IsAssignableTo(typeof(T)))
            {
                classNames.Add(name);
            }
        }

        var id = await GetSelectedId(classNames);
        return ExtranSystem.GetById(id) as EvdaniaObjektDO;
    }

    public async Task<EvdaniaObjektDO?> GetSelectedLink()
    {
        var id = await GetSelectedId(GetLinkClassNames());
        return ExtranSystem.GetById(id) as EvdaniaObjektDO;
    }

    public object GetView() => this;

    public void RefreshObjectType(Type type)
    {
    }

    public CtrlColorPicker? GetColorPicker()
    {
        return null;
    }

    /// <summary>
    /// True for types derived from ElementDO (not ElementDO itself) and for thirteen further types
    /// listed by name.
    /// </summary>
    public bool IsNetzansichtObjekt(Type type)
    {
        return type.IsSubclassOf(typeof(ElementDO)) ||
               type == typeof(AussengebietDO) ||
               type == typeof(FlaecheDO) ||
               type == typeof(GipsEinzugsflaecheDO) ||
               type == typeof(RegenschreiberDO) ||
               type == typeof(NotizDO) ||
               type == typeof(Modellgrenze2DDO) ||
               type == typeof(DetailgebietDO) ||
               type == typeof(BruchkanteDO) ||
               type == typeof(Abflusshindernis2DDO) ||
               type == typeof(GelaendeaenderungDO) ||
               type == typeof(KontrollquerschnittDO) ||
               type == typeof(StrassenablaufDO) ||
               type == typeof(RandbedingungDO);
    }

    /// <summary>
    /// Grows the edge set with selected link features that touch the current chain's two open ends.
    /// It repeats until a full pass adds nothing, so edges given in any order are picked up. Names
    /// that do not resolve are skipped.
    /// </summary>
    public async Task<List<KanteDO>> GetSelectionForAdjacentEdges(List<string> selectedEdges)
    {
        // Names that do not resolve are removed before the search, so the set holds only existing
        // edges.
        var extranSystem = ExtranSystem;
        var result = selectedEdges
                    .Select(str => extranSystem.GetByName<KanteDO>(str))
                    .Where(kante => kante != null)
                    .ToHashSet();
        var additionalEdges = (await GetSelectedLinkIds())
                             .Select(id => extranSystem.GetById<KanteDO>(id))
                             .ToHashSet();
        var anyInsert = false;
        do
        {
            anyInsert = false;
            // The two open ends are recomputed after every insert, so an edge added in this pass
            // can make the next edge in the same pass fit.
            var (oben, unten) = GetHeadAndTailForSelection(result);
            foreach (var addEdge in additionalEdges)
            {
                if (result.Contains(addEdge))
                {
                    continue;
                }

                // With nothing to extend, the first selected link is taken as the start. For
                // example, with links X (nodes 1–2), Y (2–3) and Z (5–6): X starts the chain with
                // ends 1 and 2, Y touches 2 and is added with ends 1 and 3, Z touches neither end,
                // and the next pass adds nothing, so the loop stops.
                if (result.Count == 0)
                {
                    anyInsert = true;
                    result.Add(addEdge);
                }
                else
                {
                    if (!addEdge.SchachtObenRef.Equals(oben) &&
                        !addEdge.SchachtObenRef.Equals(unten) &&
                        !addEdge.SchachtUntenRef.Equals(oben) &&
                        !addEdge.SchachtUntenRef.Equals(unten))
                    {
                        continue;
                    }

                    anyInsert = true;
                    result.Add(addEdge);
                }

                (oben, unten) = GetHeadAndTailForSelection(result);
            }
        } while (anyInsert);

        return result.ToList();
    }

    /// <summary>
    /// Counts how often each node appears as an upper or lower node. Nodes seen exactly once are
    /// the chain's ends: edges A–B and B–C give A=1, B=2, C=1, so the ends are A and C. Unless
    /// there are at least two such nodes, as with an empty set or a closed loop, both results are
    /// null, and with more than two only the first two found are returned.
    /// </summary>
    private (KnotenDO? oben, KnotenDO? unten) GetHeadAndTailForSelection(IEnumerable<KanteDO>? existingSelection)
    {
        if (existingSelection == null)
        {
            return (null, null);
        }

        var knotenDict = new Dictionary<KnotenDO, int>();
        foreach (var kante in existingSelection)
        {
            IncrementCount(knotenDict, kante.SchachtObenRef);
            IncrementCount(knotenDict, kante.SchachtUntenRef);
        }

        var endpunkte = knotenDict.Where(x => x.Value == 1)
                                  .Select(x => x.Key)
                                  .Take(2)
                                  .ToList();
        if (endpunkte.Count != 2)
        {
            return (null, null);
        }

        return (endpunkte[0], endpunkte[1]);
    }

    /// <summary>
    /// Null node references are not counted, so an edge with a missing node contributes only its
    /// other end.
    /// </summary>
    private static void IncrementCount(Dictionary<KnotenDO, int> dict, KnotenDO? node)
    {
        if (node == null)
        {
            return;
        }

        // TryAdd creates the entry at zero without overwriting an existing count, so the following
        // increment gives 1 for a new node.
        dict.TryAdd(node, 0);
        dict[node]++;
    }

    public void GipsExtRequestHandler(Form f, BusinessEntity be, BindingSource bs, bool onOff)
    {
    }

    public bool IsNetzansichtAktive()
    {
        return true;
    }

    public bool UpdateEntities(List<EvdaniaObjektDO> listEntities, bool redrawEntities)
    {
        return true;
    }

    /// <summary>
    /// Hands the request to the shared EntityPendingChangeEventHandling lookup for T.
    /// </summary>
    public IEntityPendingChangeEventHandling? GetEntityPendingChangedEventHandling<T>() where T : BusinessEntity
    {
        return EntityPendingChangeEventHandling.GetEntityPendingChangeEventHandling<T>();
    }

    public bool IsSingleNodeSelected
    {
        get
        {
            return FindIfSingleNodeSelected();
        }
    }

    /// <summary>
    /// Sums the selection counts of the node layers and is true only when exactly one node feature
    /// is selected across all of them.
    /// </summary>
    private bool FindIfSingleNodeSelected()
    {
        long count = 0;
        var nodeClassNames = GetNodeClassNames();
        foreach (string className in nodeClassNames)
        {
            if (_featureLayerByClassName.ContainsKey(className))
            {
                FeatureLayer featureLayer = _featureLayerByClassName[className];
                count += featureLayer.SelectionCount;
            }
        }

        return count == 1;
    }

    private List<string> GetNodeClassNames()
    {
        return new List<string>
               {
                   "SchachtDO",
                   "SpeicherschachtDO",
                   "AuslassDO",
                   "VersickerungselementDO",
               };
    }

    private List<string> GetLinkClassNames()
    {
        return new List<string>
               {
                   "RohrDO",
                   "WehrDO",
                   "PumpeDO",
                   "GrundSeitenauslassDO",
                   "SchieberDO",
                   "DrosselDO",
                   "QReglerDO",
                   "HReglerDO",
               };
    }

    /// <summary>
    /// A new delegate is returned on each read; C# delegates compare equal by target and method, so
    /// a handler subscribed with one instance can be removed with another.
    /// </summary>
    public PropertyChangedEventHandler aPropertyChangedEventHandler
    {
        get
        {
            return new PropertyChangedEventHandler(entity_PropertyChanged);
        }
    }

    public IAuswahlAktionProvider? AuswahlAktionenTabelle { get; set; }

    private void entity_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is KanteDO editedKante)
        {
            // Reacts only when the upper node really changed compared with its previous value;
            // setting the same node again does nothing.
            if (e.PropertyName == nameof(editedKante.SchachtOben) &&
                editedKante.SchachtOben != editedKante.SchachtObenOld)
            {
                // For edges where WasHaltungMitKnick is set, the user is warned before
                // UpdateGeometry rebuilds the shape.
                if (editedKante.WasHaltungMitKnick)
                {
                    MessageBox.Show(Properties.Resources.LostGeometryWarning,
                                    Properties.Resources.Warnung);
                    editedKante.UpdateGeometry();
                }
            }
            else if (e.PropertyName == nameof(editedKante.SchachtUnten) &&
                     editedKante.SchachtUnten != editedKante.SchachtUntenOld)
            {
                if (editedKante.WasHaltungMitKnick)
                {
                    MessageBox.Show(Properties.Resources.LostGeometryWarning,
                                    Properties.Resources.Warnung);
                    editedKante.UpdateGeometry();
                }
            }
        }
    }

    /// <summary>
    /// Runs without awaiting: the method returns at once while the names are resolved on the ArcGIS
    /// main thread. Edges are grouped by the name of their runtime type, which is the key format
    /// GetSelectionSet expects.
    /// </summary>
    public void ZoomToKanten(List<string> selectedEdges)
    {
        var kantenByEntityType = new Dictionary<string, HashSet<int>>();
        _ = QueuedTask.Run(() =>
                           {
                               var extranSystem = ExtranSystem;
                               foreach (var name in selectedEdges)
                               {
                                   var kante = extranSystem.GetByName<KanteDO>(name);
                                   if (kante != null)
                                   {
                                       if (!kantenByEntityType.ContainsKey(kante.GetType().Name))
                                       {
                                           kantenByEntityType[kante.GetType().Name] = new HashSet<int>();
                                       }

                                       kantenByEntityType[kante.GetType().Name].Add(kante.Id);
                                   }
                               }

                               // These calls queue their own tasks and are not awaited here, so
                               // they run after this lambda has finished.
                               ZoomToFeatures(kantenByEntityType);

                               FlashFeatures(kantenByEntityType);
                           }
                          );
    }

    public void StopToolWaitForMouseClickCoord()
    {
    }

    public bool Is_ToolWaitForMouseClickCoord_Busy { get; set; }

    public Form? getParentForm()
    {
        return null;
    }

    public void UpdateDatabaseAnsicht(bool allesNeuzeichnen)
    {
    }

    public void SetViewToolDefault()
    {
    }

    public Cursor Cursor { get; set; }

    public string Text { get; set; }

    /// <summary>
    /// Builds one SelectionSet across all given classes and flashes it; an empty set returns
    /// without touching the view.
    /// </summary>
    public async Task FlashFeatures(Dictionary<string, HashSet<int>> idsByFeatureClassName)
    {
        await QueuedTask.Run(
                             () =>
                             {
                                 var set = GetSelectionSet(idsByFeatureClassName);
                                 if (set.IsEmpty)
                                 {
                                     return;
                                 }

                                 MapView.Active.FlashFeature(set);
                             }
                            );
    }

    /// <summary>
    /// Zooms to the combined features of all given classes and then flashes them; if none resolve,
    /// the view is left unchanged.
    /// </summary>
    public async Task ZoomToFeatures(Dictionary<string, HashSet<int>> idsByFeatureClassName)
    {
        await QueuedTask.Run(() =>
                             {
                                 var set = GetSelectionSet(idsByFeatureClassName);
                                 if (set.IsEmpty)
                                 {
                                     return;
                                 }

                                 MapView.Active.ZoomTo(set);
                                 MapView.Active.FlashFeature(set);
                             }
                            );
    }

    /// <summary>
    /// The zoom is awaited before the flash so the highlight appears in the new extent.
    /// </summary>
    public async Task ZoomToGeometry(Geometry geometry)
    {
        await QueuedTask.Run(() => { MapView.Active.ZoomTo(geometry); });
        await FlashGeometry(geometry);
    }

    /// <summary>
    /// Only polygons are highlighted; other geometry types return at once. A red polygon overlay is
    /// added, held for 500 ms by sleeping on the queued thread, and removed when the overlay is
    /// disposed.
    /// </summary>
    public async Task FlashGeometry(Geometry geometry)
    {
        await QueuedTask.Run(() =>
                             {
                                 if (geometry.GeometryType != GeometryType.Polygon)
                                 {
                                     return;
                                 }

                                 using (var overlay = MapView.Active.AddOverlay(geometry,
                                                             SymbolFactory.Instance.ConstructPolygonSymbol(
                                                                  ColorFactory.Instance.RedRGB)
                                                                         .MakeSymbolReference()))
                                 {
                                     Thread.Sleep(500);
                                 }
                             }
                            );
    }

    /// <summary>
    /// Applies the filter with the given combination method to the class's layer; an unknown class
    /// name does nothing.
    /// </summary>
    public async Task SelectFeaturesAsync(string className, QueryFilter filter, SelectionCombinationMethod method)
    {
        await QueuedTask.Run(() =>
                             {
                                 if (_featureLayerByClassName.ContainsKey(className))
                                 {
                                     _featureLayerByClassName[className].Select(filter, method);
                                 }
                             }
                            );
    }

    /// <summary>
    /// Builds one SelectionSet from project Id values grouped by class. A key without the "DO"
    /// ending is completed, so "Rohr" finds the "RohrDO" layer. Classes without a layer are
    /// skipped. Two keys that normalise to the same class, such as "Rohr" and "RohrDO", make Add
    /// throw ArgumentException.
    /// </summary>
    private SelectionSet GetSelectionSet(Dictionary<string, HashSet<int>> idsByFeatureClassName)
    {
        var selectionSets = new Dictionary<FeatureLayer, List<long>>();
        foreach (var (className, ids) in idsByFeatureClassName)
        {
            var modifiedClassName = className;
            if (!modifiedClassName.EndsWith("DO"))
            {
                modifiedClassName += "DO";
            }

            if (!_featureLayerByClassName.ContainsKey(modifiedClassName))
            {
                continue;
            }

            var layer = _featureLayerByClassName[modifiedClassName];
            var objIds = GetOidsForIds(layer, ids);
            selectionSets.Add(layer, objIds);
        }

        return SelectionSet.FromDictionary(selectionSets);
    }

    /// <summary>
    /// Translates project Id values into the layer's ArcGIS object IDs with a single IN query; a
    /// null or empty set gives an empty list without querying.
    /// </summary>
    private List<long> GetOidsForIds(FeatureLayer layer, HashSet<int> ids)
    {
        var result = new HashSet<long>();
        if (ids == null || !ids.Any())
        {
            return result.ToList();
        }

        var queryFilter = new QueryFilter { WhereClause = QueryHelper.CreateIdInListQuery(ids) };
        using (var cursor = layer.Search(queryFilter))
        {
            while (cursor.MoveNext())
            {
                result.Add(Convert.ToInt32(cursor.Current.GetObjectID()));
            }

            return result.ToList();
        }
    }

    /// <summary>
    /// async void: exceptions are caught here, because callers cannot await the call or observe its
    /// failures. It always opens the Netzansicht settings page.
    /// </summary>
    public async void ShowEinstellungenDialog(IWin32Window parent, bool switchToChecksSettings)
    {
        try
        {
            var operation = new OperationEinstellungen(_project, EinstellungenViewModel.EinstellungsPage.Netzansicht);
            await operation.Execute();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
            Evdania.IO.Logger.Log.Message(e);
        }
    }

    /// <summary>
    /// Returns the object ID of the first feature whose Id attribute matches, or -1 when there is
    /// none.
    /// </summary>
    private int GetOidFromExtranSystemId(FeatureLayer layer, int extranSystemId)
    {
        var objectId = -1;
        var qf = new QueryFilter { WhereClause = $"Id = {extranSystemId}" };
        using (var cursor = layer.Search(qf))
        {
            using (FeatureClass featureClass = layer.GetOriginFeatureClass())
            {
                using (FeatureClassDefinition featureClassDefinition = featureClass.GetDefinition())
                {
                    var objectIdField = featureClassDefinition.GetObjectIDField();
                    if (cursor.MoveNext())
                    {
                        objectId = Convert.ToInt32(cursor.Current[objectIdField]);
                    }

                    return objectId;
                }
            }
        }
    }

    /// <summary>
    /// Resolves the layer and object ID first; when either is missing the method returns without
    /// opening a dialog. Otherwise the non-modal object dialog opens for that feature.
    /// </summary>
    public async Task ShowObjektDialog(string objName, string objTyp, int extranSystemId)
    {
        FeatureLayer? featureLayer = GetFeatureLayerForObject(extranSystemId);
        if (featureLayer == null)
        {
            return;
        }

        var oid = -1;
        await QueuedTask.Run(() =>
                             {
                                 oid = GetOidFromExtranSystemId(featureLayer, extranSystemId);
                             }
                            );
        if (oid == -1)
        {
            return;
        }

        var operation = new OperationNonModalObjectDialog(_project);
        await operation.ShowObjektdialogForOid(featureLayer, oid);
    }

    public void SetViewExtent(DotSpatial.Data.Extent extent)
    {
    }

    public void HighlightArea(NetTopologySuite.Geometries.Polygon polygon)
    {
    }

    /// <summary>
    /// The raster members pass their arguments straight to the RasterLayerLoader created for this
    /// project.
    /// </summary>
    public async Task ShowRegenraster(RegenrasterDO regenraster, DateTime start, DateTime end,
                                      string layerName)
    {
        await _rasterLayerLoader.ShowRegenraster(regenraster, start, end, layerName);
    }

    public async Task ShowGelaendemodellRaster(GelaendemodellRasterDO model)
    {
        await _rasterLayerLoader.ShowGelaendemodellRaster(model);
    }

    public bool CanShowGelaendemodell(GelaendemodellRasterDO model)
    {
        return _rasterLayerLoader.CanShowGelaendemodell(model);
    }

    public async Task ClearUnusedDgmRasterDatasets()
    {
        await _rasterLayerLoader.ClearUnusedDgmRasterDatasets();
    }

    /// <summary>
    /// Escapes input for the LIKE pattern built in DoSearchAndSelectInNetzansicht: underscores get
    /// the § escape and single quotes are doubled, so "A_'B" becomes "A§_''B".
    /// </summary>
    internal static string EscapeForLike(string input)
    {
        return input.Replace("_", "§_").Replace("'", "''");
    }
}
