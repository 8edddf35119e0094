/*
 * Result polygon for one Oid, with a settable engine shape, an emptiness check and a union with a
 * topology polygon.
 */
using Thiessen.CoreGeometry;
using Thiessen.Topology;

namespace Thiessen
{
    public interface IThiessenResultantPolygon
    {
        int Oid { get; }
        IEnginePolygon Shape { get; set; }
        bool IsEmpty { get; }
        void Union(ISimpleTopologyPolygon polygon);
    }
}
