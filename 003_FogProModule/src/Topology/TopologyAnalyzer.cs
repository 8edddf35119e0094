using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.Common.ProgressBars;
using FogProModule.Proxies;

namespace FogProModule.Topology;

/// <summary>
/// Klasse mit Logik zum Finden der topologischen Fehler (Überlappungen und Lücken) der Flächen, auf
/// die sich die Prüfregeln beziehen.
/// </summary>
internal class TopologyAnalyzer
{
    /// <summary>
    /// Overlaps and gaps smaller than this (square metres) are rounding noise of the overlay, not
    /// errors.
    /// </summary>
    private const double MinimumErrorArea = 0.0001;

    private readonly Geodatabase _geodatabase;
    private readonly TopologyScratchWorkspace _scratchWorkspace;
    private readonly SpatialReference _spatialReference;

    /// <summary>
    /// One polygon of a checked feature class with its model id.
    /// </summary>
    private record AreaFeature(string FeatureClassName, int Id, Polygon Shape)
    {
        public Envelope Extent { get; } = Shape.Extent;
    }

    public TopologyAnalyzer(Geodatabase geodatabase, TopologyScratchWorkspace scratchWorkspace, SpatialReference spatialReference)
    {
        _geodatabase = geodatabase;
        _scratchWorkspace = scratchWorkspace;
        _spatialReference = spatialReference;
    }

    /// <summary>
    /// Checks the rules one after another; every rule looks at all features of all its feature
    /// classes together. Rule types other than no-overlap and no-gap find nothing.
    /// </summary>
    public async Task<List<TopologyError>> FindTopologyErrorsAsync(List<TopologyRule> rules, IFogProProgressor progress)
    {
        if (!rules.Any())
        {
            return new List<TopologyError>();
        }

        // Reading the geodatabase must happen on the worker thread; the task of the async lambda
        // is awaited as well, so its exceptions reach the caller.
        return await await QueuedTaskProxy.Run(async () =>
        {
            List<TopologyError> errors = new List<TopologyError>();
            progress.PrepareSimpleTaskSharing(rules.Count);
            foreach (TopologyRule rule in rules)
            {
                IFogProProgressor ruleProgress = progress.GetNextChild();
                ruleProgress.PrepareOwnTask(2);
                List<AreaFeature> features = await ReadFeaturesAsync(rule);
                ruleProgress.Step();

                if (rule.RuleType == TopologyRuleType.AreaNoOverlap)
                {
                    errors.AddRange(FindOverlaps(rule, features));
                }
                else if (rule.RuleType == TopologyRuleType.AreaNoGap)
                {
                    errors.AddRange(FindGaps(rule, features));
                }
                ruleProgress.Step();
            }

            return errors;
        }, progress);
    }

    private async Task<List<AreaFeature>> ReadFeaturesAsync(TopologyRule rule)
    {
        List<AreaFeature> features = new List<AreaFeature>();
        foreach (TopologyFeatureClassDefinition definition in rule.FeatureClassDefinitions)
        {
            // With a where clause the helper hands back a filtered copy in the scratch workspace;
            // the errors still name the original class.
            using FeatureClass featureClass = await TopologyFeatureClassHelper.GetFeatureClass(_geodatabase, _scratchWorkspace.Default, definition);
            using RowCursor cursor = featureClass.Search();
            while (cursor.MoveNext())
            {
                using Row row = cursor.Current;
                if (row is Feature feature && feature.GetShape() is Polygon polygon && !polygon.IsEmpty)
                {
                    features.Add(new AreaFeature(definition.FeatureClassName, Convert.ToInt32(row["Id"]), polygon));
                }
            }
        }

        return features;
    }

    /// <summary>
    /// Every pair of features that share area gives an overlap piece; touching pieces are merged,
    /// so one error is one connected overlap area with all features that take part in it.
    /// </summary>
    private List<TopologyError> FindOverlaps(TopologyRule rule, List<AreaFeature> features)
    {
        List<(AreaFeature First, AreaFeature Second, Polygon Shape)> pieces = new();
        // Sorted by the left edge, so the inner loop stops at the first feature right of the
        // current one.
        List<AreaFeature> sorted = features.OrderBy(f => f.Extent.XMin).ToList();
        for (int i = 0; i < sorted.Count; i++)
        {
            for (int j = i + 1; j < sorted.Count && sorted[j].Extent.XMin <= sorted[i].Extent.XMax; j++)
            {
                if (!ExtentsOverlap(sorted[i].Extent, sorted[j].Extent))
                {
                    continue;
                }

                Geometry intersection = GeometryEngine.Instance.Intersection(sorted[i].Shape, sorted[j].Shape);
                if (intersection is Polygon piece && piece.Area > MinimumErrorArea)
                {
                    pieces.Add((sorted[i], sorted[j], piece));
                }
            }
        }

        List<TopologyError> errors = new List<TopologyError>();
        if (!pieces.Any())
        {
            return errors;
        }

        Geometry overlapArea = GeometryEngine.Instance.Union(pieces.Select(p => (Geometry)p.Shape));
        foreach (Polygon part in SingleParts(overlapArea))
        {
            TopologyError error = new TopologyError(rule, part);
            foreach (var piece in pieces)
            {
                if (ExtentsOverlap(part.Extent, piece.Shape.Extent) && SharedArea(part, piece.Shape) > MinimumErrorArea)
                {
                    error.AddObject(piece.First.FeatureClassName, piece.First.Id);
                    error.AddObject(piece.Second.FeatureClassName, piece.Second.Id);
                }
            }

            errors.Add(error);
        }

        return errors;
    }

    /// <summary>
    /// A gap is an area enclosed by the features but covered by none of them. Each gap lists the
    /// features around it with the length of the border they share with it.
    /// </summary>
    private List<TopologyError> FindGaps(TopologyRule rule, List<AreaFeature> features)
    {
        List<TopologyError> errors = new List<TopologyError>();
        if (!features.Any())
        {
            return errors;
        }

        Geometry coveredArea = GeometryEngine.Instance.Union(features.Select(f => (Geometry)f.Shape));
        Envelope extent = coveredArea.Extent;
        // A frame a little larger than the covered area: what of it stays uncovered is the open
        // surrounding, reaching the frame, plus the enclosed gaps.
        Envelope frame = EnvelopeBuilderEx.CreateEnvelope(extent.XMin - 1, extent.YMin - 1, extent.XMax + 1, extent.YMax + 1, _spatialReference);
        Geometry uncoveredArea = GeometryEngine.Instance.Difference(frame, coveredArea);

        foreach (Polygon part in SingleParts(uncoveredArea))
        {
            if (part.Extent.XMin < extent.XMin)
            {
                continue;
            }

            TopologyError error = new TopologyError(rule, part);
            foreach (AreaFeature feature in features.Where(f => ExtentsOverlap(f.Extent, part.Extent)))
            {
                Geometry border = GeometryEngine.Instance.Intersection(feature.Shape, part, GeometryDimensionType.EsriGeometry1Dimension);
                if (border is Polyline line && line.Length > 0)
                {
                    error.EdgeInfos.Add(new EdgeInfo(feature.FeatureClassName, feature.Id, line.Length));
                    error.AddObject(feature.FeatureClassName, feature.Id);
                }
            }

            errors.Add(error);
        }

        return errors;
    }

    private static IEnumerable<Polygon> SingleParts(Geometry geometry)
    {
        if (geometry == null || geometry.IsEmpty)
        {
            return Enumerable.Empty<Polygon>();
        }

        return GeometryEngine.Instance.MultipartToSinglePart(geometry)
            .OfType<Polygon>()
            .Where(p => p.Area > MinimumErrorArea);
    }

    private static double SharedArea(Polygon first, Polygon second)
    {
        return GeometryEngine.Instance.Intersection(first, second) is Polygon shared ? shared.Area : 0;
    }

    /// <summary>
    /// True when the rectangles overlap or touch; a gap's neighbours may touch it only at a border.
    /// </summary>
    private static bool ExtentsOverlap(Envelope first, Envelope second)
    {
        return first.XMin <= second.XMax && second.XMin <= first.XMax
            && first.YMin <= second.YMax && second.YMin <= first.YMax;
    }
}
