/*
 * Pairs a polygon id with nested lists of Fortune vector nodes.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Construction.Components;

public class ThiessenResultPolygonNodesRawData : IThiessenResultPolygonNodesRawData
{
    public int PolygonId { get; set; }
    public IList<IList<FortuneVector>> Nodes { get; set; }
}
