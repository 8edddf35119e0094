using ArcGIS.Core.Geometry;

namespace FogProModule.Topology;

/// <summary>
/// Ein topologischer Fehler: die Fehlerfläche (Überlappung oder Lücke), die Regel, gegen die sie
/// verstößt, und die beteiligten Objekte.
/// </summary>
public class TopologyError
{
    public TopologyError(TopologyRule rule, Polygon errorShape)
    {
        Rule = rule;
        ErrorShape = errorShape;
    }

    public TopologyRule Rule { get; }

    public Polygon ErrorShape { get; }

    /// <summary>
    /// Size of the error area in the units of its spatial reference (square metres).
    /// </summary>
    public double Area => ErrorShape?.Area ?? 0;

    /// <summary>
    /// Model ids ("Id" field) of the objects involved, keyed by feature class name: the overlapping
    /// objects of an overlap, the neighbours of a gap. The fixers remove ids they have cut.
    /// </summary>
    public Dictionary<string, HashSet<int>> IdsGroupedByFeatureClassName { get; } = new();

    /// <summary>
    /// For a gap, the length of the border each neighbour shares with it; empty for an overlap.
    /// </summary>
    public List<EdgeInfo> EdgeInfos { get; } = new();

    public bool IsFixed { get; set; }

    /// <summary>
    /// Object id of the error's row in the error layer; -1 until the error is drawn.
    /// </summary>
    public long LayerOid { get; set; } = -1;

    /// <summary>
    /// The objects involved as text, e.g. "Flaeche: 3, 7; GipsEinzugsflaeche: 12".
    /// </summary>
    public string ObjectsText => string.Join("; ", IdsGroupedByFeatureClassName
        .Where(e => e.Value.Any())
        .Select(e => $"{e.Key}: {string.Join(", ", e.Value.OrderBy(id => id))}"));

    public void AddObject(string featureClassName, int id)
    {
        if (!IdsGroupedByFeatureClassName.TryGetValue(featureClassName, out HashSet<int> ids))
        {
            ids = new HashSet<int>();
            IdsGroupedByFeatureClassName[featureClassName] = ids;
        }

        ids.Add(id);
    }
}
