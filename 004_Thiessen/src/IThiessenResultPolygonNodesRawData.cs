/*
 * Raw polygon data whose shape is held as lists of FortuneVector nodes.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen
{
    public interface IThiessenResultPolygonNodesRawData : IThiessenResultPolygonRawData
    {
        IList<IList<FortuneVector>> Nodes { get; set; }
    }
}
