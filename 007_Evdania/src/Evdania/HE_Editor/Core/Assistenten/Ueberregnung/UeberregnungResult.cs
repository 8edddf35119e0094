using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace Evdania.HE_Editor.Core.Assistenten.Ueberregnung
{
    /// <summary>The outcome of assigning rain gauges to areas.</summary>
    public class UeberregnungResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>The Thiessen polygon of each rain gauge, by gauge name.</summary>
        public List<KeyValuePair<string, MultiPolygon>> ListPolygons { get; } = new List<KeyValuePair<string, MultiPolygon>>();
    }
}
