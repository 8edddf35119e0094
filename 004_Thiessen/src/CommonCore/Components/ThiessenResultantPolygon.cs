using Thiessen.CoreGeometry;
using Thiessen.Topology;

namespace Thiessen.CommonCore.Components
{
    /// <summary>Represents a result polygon restituted by Thiessen engine.</summary>
    public class ThiessenResultantPolygon : IThiessenResultantPolygon
    {
        /// <summary>
        /// Shape starts null, so the polygon reports empty until one is assigned.
        /// </summary>
        public ThiessenResultantPolygon(int oid)
        {
            Oid = oid;
        }

        /// <summary>Oid of the element for which the polygon was built.</summary>
        public int Oid { get; }

        /// <summary>The resultant polygon.</summary>
        public IEnginePolygon Shape { get; set; }

        public bool IsEmpty => Shape == null || Shape.IsEmpty;

        /// <summary>
        /// Needs Shape set; the other geometry is appended to this shape in place.
        /// </summary>
        public void Union(ISimpleTopologyPolygon polygon)
        {
            Shape.AppendPolygon(polygon.Geometry);
        }
    }
}
