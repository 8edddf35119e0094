// Stand-in for DotSpatial.Base.GeomFactory (DotSpatial is not served); hands on to NetTopologySuite.
using NetTopologySuite.Geometries;

namespace DotSpatial.Base
{
    /// <summary>The shared geometry factory; a NetTopologySuite factory with floating precision.</summary>
    public static class GeomFactory
    {
        public static GeometryFactory Instance { get; } = new GeometryFactory();
    }
}
