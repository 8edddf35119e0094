/*
 * Maps a string key to lists of node lists made of Fortune vectors.
 */
using System.Collections.Generic;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Construction.Components;

public class ThiessenResultPolygonNodes : Dictionary<
        string,
        List<IList<FortuneVector>>
    >
{
}
