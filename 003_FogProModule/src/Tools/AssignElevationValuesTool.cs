/*
 * Assigns heights to selected KnotenDO nodes, or to the end bottom heights of selected RohrDO
 * entities, from a chosen source, optionally shifted up or down by a fixed distance. ExecuteAsync
 * brackets the work with the project's before and after Extran operation calls and runs
 * InternalExecute on the queued task proxy. InternalExecute first fills a node-to-elevation cache
 * from .tif rasters when the source is Dgm, then dispatches on the target to a loop. Each loop
 * reads a source value, converts it with GetConvertedValue and writes it only when it differs from
 * the current one. The returned count is the number of writes made.
 */
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using FogProModule.Common.SpatialIndex;
using FogProModule.GALMEVIKTools;
using FogProModule.Project;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools;

class AssignElevationValuesTool
{
    private readonly FogProProject _project;

    /// <summary>
    /// Keys are entity types and values are entity IDs; the loops filter the keys with
    /// IsAssignableTo, so an ID is visited only when it is listed under a type that fits the chosen
    /// target.
    /// </summary>
    public required Dictionary<Type, HashSet<int>> SelectedIdsByType { get; init; }

    public required EAssignValueSourceTypes SourcePropertyType { get; init; }

    /// <summary>
    /// Read only when the source is Dgm; if it is null, PrepareDgm returns early, the cache stays
    /// empty and every Dgm lookup yields null, so nothing is written.
    /// </summary>
    public required GelaendemodellRasterDO? DgmRaster { get; init; }

    public required EAssignValueTargetTypes TargetPropertyType { get; init; }

    public required EAssignValueRelationTypes RelationType { get; init; }

    /// <summary>
    /// Added for DistanceAbove, subtracted for DistanceBelow and ignored for Equal.
    /// </summary>
    public required double Distance { get; init; }

    /// <summary>
    /// When false, only targets whose current value is null are filled; existing heights are left
    /// as they are.
    /// </summary>
    public required bool OverwriteExistingValues { get; init; }

    public AssignElevationValuesTool(FogProProject project)
    {
        _project = project;
    }

    public async Task<int> ExecuteAsync()
    {
        using var mainProgressor = new RootProgressor(Properties.Resources.HoehenwerteZuweisen);
        int nrChanges = 0;

        // The assignment child gets weight 4 and the after-operation child weight 1, matching the
        // two GetNextChild calls below in that order.
        mainProgressor.PrepareWeightedTaskSharing([4, 1]);

        await _project.BeforeExtranOperation();

        var p = mainProgressor.GetNextChild();
        // nrChanges is set inside the closure, and the await ensures it holds the result before it
        // is returned.
        await Proxies.QueuedTaskProxy.Run(() => { nrChanges = InternalExecute(p); }, p);

        await _project.AfterExtranOperation(Properties.Resources.HoehenwerteZuweisen, mainProgressor.GetNextChild());

        return nrChanges;
    }

    private int InternalExecute(IFogProProgressor p)
    {
        // Must run before the dispatch, because GetDgmElevation only reads the cache that
        // PrepareDgm fills.
        PrepareDgm();

        return TargetPropertyType switch
        {
            EAssignValueTargetTypes.Deckelhoehe => AssignDeckelhoehe(p),
            EAssignValueTargetTypes.Gelaendehoehe => AssignGelaendehoehe(p),
            EAssignValueTargetTypes.Sohlhoehe => AssignSohlhoehe(p),
            EAssignValueTargetTypes.Haltungssohle => AssignHaltungssohle(p),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Each end of a RohrDO is handled on its own, taking the source from the node on that end, so
    /// one entity can add 0, 1 or 2 to the count. Example: source Sohlhoehe 100.0 with
    /// DistanceBelow and Distance 0.5 sets the end height to 99.5.
    /// </summary>
    private int AssignHaltungssohle(IFogProProgressor p)
    {
        int nrChanges = 0;

        var rohrTypes = SelectedIdsByType.Keys.Where(t => t.IsAssignableTo(typeof(RohrDO))).ToList();

        p.PrepareOwnTask(rohrTypes.Sum(t => SelectedIdsByType[t].Count));

        foreach (var typ in rohrTypes)
        {
            foreach (var eId in SelectedIdsByType[typ])
            {
                p.Step();

                var rohr = (RohrDO)_project.ExtranSystem.GetById(eId)!;

                // The end is skipped if it has no node; with OverwriteExistingValues false it is
                // also skipped when it already has a height.
                if (rohr.SchachtObenRef is not null && (!rohr.SohlhoeheObenNullable.HasValue || OverwriteExistingValues)) // Oberes Ende
                {
                    var val = GetConvertedValue(GetKnotenSourceValue(rohr.SchachtObenRef));
                    if (val is not null && val.Value != rohr.SohlhoeheOben)
                    {
                        rohr.SohlhoeheOben = val.Value;
                        nrChanges++;
                    }
                }

                if (rohr.SchachtUntenRef is not null && (!rohr.SohlhoeheUntenNullable.HasValue || OverwriteExistingValues)) // Unteres Ende
                {
                    var val = GetConvertedValue(GetKnotenSourceValue(rohr.SchachtUntenRef));
                    if (val is not null && val.Value != rohr.SohlhoeheUnten)
                    {
                        rohr.SohlhoeheUnten = val.Value;
                        nrChanges++;
                    }
                }
            }
        }

        return nrChanges;
    }

    /// <summary>
    /// A null source stays null, so the caller writes nothing. Example: 312.4 with DistanceAbove
    /// and Distance 1.2 gives 313.6.
    /// </summary>
    private double? GetConvertedValue(double? sourceValue)
    {
        if (sourceValue is null)
            return null;

        return RelationType switch
        {
            EAssignValueRelationTypes.Equal => sourceValue,
            EAssignValueRelationTypes.DistanceAbove => sourceValue + Distance,
            EAssignValueRelationTypes.DistanceBelow => sourceValue - Distance,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private double? GetKnotenSourceValue(KnotenDO knoten)
    {
        // Deckelhoehe exists only on SchachtDO, so any other node type yields null and is skipped;
        // Dgm reads the cache built by PrepareDgm.
        return SourcePropertyType switch
        {
            EAssignValueSourceTypes.Deckelhoehe => (knoten as SchachtDO)?.Deckelhoehe0,
            EAssignValueSourceTypes.Sohlhoehe => knoten.Sohlhoehe0,
            EAssignValueSourceTypes.Gelaendehoehe => knoten.Gelaendehoehe0,
            EAssignValueSourceTypes.Dgm => GetDgmElevation(knoten),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private int AssignDeckelhoehe(IFogProProgressor p)
    {
        // With T as SchachtDO, only selected types assignable to SchachtDO are visited.
        return AssignKnotenHoehe<SchachtDO>(e => e.Deckelhoehe0, (entity, d) => entity.Deckelhoehe = d, p);
    }

    private int AssignSohlhoehe(IFogProProgressor p)
    {
        return AssignKnotenHoehe<KnotenDO>(e => e.Sohlhoehe0, (entity, d) => entity.Sohlhoehe = d, p);
    }

    private int AssignGelaendehoehe(IFogProProgressor p)
    {
        return AssignKnotenHoehe<KnotenDO>(e => e.Gelaendehoehe0, (entity, d) => entity.Gelaendehoehe = d, p);
    }

    /// <summary>
    /// Shared loop for node targets. Only selected types assignable to T are visited, so for
    /// Deckelhoehe nodes that are not SchachtDO are never touched. getter and setter pick the
    /// height that is read and written.
    /// </summary>
    private int AssignKnotenHoehe<T>(Func<T, double?> getter, Action<T, double> setter, IFogProProgressor p) where T : KnotenDO
    {
        int nrChanges = 0;

        var targetTypes = SelectedIdsByType.Keys.Where(t => t.IsAssignableTo(typeof(T))).ToList();

        p.PrepareOwnTask(targetTypes.Sum(t => SelectedIdsByType[t].Count));

        foreach (var typ in targetTypes)
        {
            foreach (var eId in SelectedIdsByType[typ])
            {
                p.Step();

                var knoten = (T)_project.ExtranSystem.GetById(eId)!;

                // The getter serves twice: here to apply the overwrite rule and below to detect
                // whether the value actually changes.
                if (getter(knoten) is null || OverwriteExistingValues)
                {
                    double? newValue = null;

                    // Node-based sources are read from the node itself; Haltungssohle instead
                    // takes the lowest end height of the RohrDO entities attached to the node.
                    if (SourcePropertyType is EAssignValueSourceTypes.Deckelhoehe
                        or EAssignValueSourceTypes.Sohlhoehe
                        or EAssignValueSourceTypes.Gelaendehoehe
                        or EAssignValueSourceTypes.Dgm)
                    {
                        newValue = GetConvertedValue(GetKnotenSourceValue(knoten));
                    }
                    // Minimalste Sohlhöhe der vernetzten Kanten
                    else if (SourcePropertyType == EAssignValueSourceTypes.Haltungssohle)
                    {
                        newValue = GetConvertedValue(GetMinKanteElevation(knoten));
                    }
                    
                    // If the new value equals the current one, nothing is written and the count
                    // does not grow.
                    if (newValue is not null && newValue != getter(knoten))
                    {
                        setter(knoten, newValue.Value);
                        nrChanges++;
                    }
                }
            }
        }

        return nrChanges;
    }

    /// <summary>
    /// For each RohrDO attached to the node, takes the end height on this node's side: the upper
    /// end if the node is its SchachtObenRef, otherwise the lower end. Example: ends at 101.2, null
    /// and 100.8 give 100.8; if there are no RohrDO entities or all ends are null, the result is
    /// null.
    /// </summary>
    private double? GetMinKanteElevation(KnotenDO knoten)
    {
        double? minWert = null;
        foreach (var rohr in knoten.ListRefs.OfType<RohrDO>().ToList())
        {
            double? rohrWert = rohr.SchachtObenRef == knoten
                ? rohr.SohlhoeheObenNullable
                : rohr.SohlhoeheUntenNullable;

            if (rohrWert is not null && (minWert is null || rohrWert < minWert))
                minWert = rohrWert;
        }

        return minWert;
    }

    /// <summary>
    /// Holds entries only for nodes that lie inside a raster and have a convertible pixel value
    /// that is not NoData.
    /// </summary>
    private Dictionary<KnotenDO, double> _dgmNodeElevations = new();

    private double? GetDgmElevation(KnotenDO knoten)
    {
        if (_dgmNodeElevations.TryGetValue(knoten, out var value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Runs only for the Dgm source with a raster path set. It indexes the raster extents, groups
    /// nodes by the file that contains them, and then opens each file once to read their pixel
    /// values.
    /// </summary>
    private void PrepareDgm()
    {
        string? dir = DgmRaster?.AbsPath;

        if (SourcePropertyType != EAssignValueSourceTypes.Dgm || dir is null)
            return;

        if (!Directory.Exists(dir))
            throw new DirectoryNotFoundException(string.Format(Properties.Resources.VerzeichnisExistiertNicht, dir));

        var nodesToQueryDgm = GetPotentiallyRelevantNodes();

        if (!nodesToQueryDgm.Any())
            return;

        // Matches the .tif extension in any letter case and keeps only file names, since the
        // helper takes the directory and the name separately.
        var files = Directory.GetFiles(dir).Where(f => Path.GetExtension(f).ToLower() == ".tif").Select(f => new FileInfo(f).Name).ToList();
        
        // Prepare spatial intex of raster extents in dgm
        var spatialIndex = new SimpleSpatialIndex<RasterExtentProvider>(1000);

        foreach (var fileName in files)
        {
            // Each file is opened here only to read its extent and is disposed at the end of the
            // iteration.
            using var rasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(dir, fileName);

            var geometryEnvelope = Common.GeometryUtils.NetTopoGeometryConverter.GetNetTopoEnvelopeFromEsriEnvelope(rasterDataset.GetExtent());

            var rasterExtentProvider = new RasterExtentProvider(fileName, geometryEnvelope);

            spatialIndex.AddGeometry(rasterExtentProvider);
        }

        // FileName -> List of Nodes
        var nodesByFileName = new Dictionary<string, List<KnotenDO>>();
        // Nodes are grouped per file so that each raster is fully loaded only once in the loop
        // below.
        foreach (var knoten in nodesToQueryDgm)
        {
            if (knoten.Geometry?.Coordinate is not null)
            {
                foreach (var rasterExtentProvider in spatialIndex.GetPotentiallyIntersectingGeometries(knoten.Geometry.Coordinate))
                {
                    // The index returns candidates only, so containment is checked exactly; with
                    // overlapping rasters the node goes to the first file that contains it.
                    if (rasterExtentProvider.Envelope.Contains(knoten.Geometry.Coordinate))
                    {
                        if (!nodesByFileName.ContainsKey(rasterExtentProvider.FileName))
                            nodesByFileName[rasterExtentProvider.FileName] = new List<KnotenDO>();

                        nodesByFileName[rasterExtentProvider.FileName].Add(knoten);
                        break; // Only one matching raster file should exist for each node, so we can break here
                    }
                }
            }
        }
        
        // Process nodes by their DGM files
        foreach (var nodes in nodesByFileName)
        {
            string file = nodes.Key;
            
            using var rasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(dir, file);
            // The whole raster is read, so memory use grows with the size of the file.
            using var esriRaster = rasterDataset.CreateFullRaster();
            
            double noDataValue = GetNoDataValue(esriRaster.GetNoDataValue());
            int width = esriRaster.GetWidth();
            int height = esriRaster.GetHeight();
            
            foreach (var knoten in nodes.Value)
            {
                var coord = knoten.Geometry.Coordinate;
                // MapToPixel returns column and row; coordinates outside the pixel grid are
                // skipped, which leaves the node without a cache entry.
                var rasterCoords = esriRaster.MapToPixel(coord.X, coord.Y);
                int col = rasterCoords.Item1;
                int row = rasterCoords.Item2;
                
                if (col >= 0 && col < width && row >= 0 && row < height)
                {
                    // Reads band 0 only.
                    object value = esriRaster.GetPixelValue(0, col, row);
                    if (value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(value);
                            // NoData pixels and values that cannot be converted leave no entry, so
                            // the node later gets null and is not changed.
                            if (val == noDataValue)
                            {
                                continue;
                            }

                            _dgmNodeElevations[knoten] = val;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
        }
    }

    private static double GetNoDataValue(object noDataValue)
    {
        return NoDataHelper.GetDoubleNoDataValue(noDataValue);
    }

    /// <summary>
    /// Collects selected nodes, plus both end nodes of selected KanteDO entities, so that RohrDO
    /// targets can query the DGM at their ends. A node can appear more than once; it then maps to
    /// the same pixel and its cache entry is simply written again.
    /// </summary>
    private List<KnotenDO> GetPotentiallyRelevantNodes()
    {
        List<KnotenDO> result = new();

        foreach (var idsOfType in SelectedIdsByType)
        {
            foreach (var id in idsOfType.Value)
            {
                var entity = _project.ExtranSystem.GetById(id);
                if (entity is KnotenDO knoten)
                {
                    result.Add(knoten);
                }
                else
                {
                    if (entity is KanteDO kante)
                    {
                        if (kante.SchachtObenRef is not null)
                            result.Add(kante.SchachtObenRef);
                        if (kante.SchachtUntenRef is not null)
                            result.Add(kante.SchachtUntenRef);
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Exposes one fixed envelope at any resolution, so the spatial index treats each raster as a
    /// single rectangle.
    /// </summary>
    private class RasterExtentProvider : IExtentProvider
    {
        public RasterExtentProvider(string fileName, NetTopologySuite.Geometries.Envelope envelope)
        {
            FileName = fileName;
            Envelope = envelope;
        }
    
        public string FileName { get; }

        public NetTopologySuite.Geometries.Envelope Envelope { get; }

        public NetTopologySuite.Geometries.Envelope[] GetRepresentingEnvelopes(double resolution)
        {
            return [Envelope];
        }
    }
}
