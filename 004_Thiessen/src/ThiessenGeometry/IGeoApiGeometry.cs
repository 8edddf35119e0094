using NetTopologySuite.Geometries;

namespace ThiessenGeometry;

/// <summary>
/// What every NetTopologySuite adapter offers the others: its factory and its shape as an NTS
/// geometry.
/// </summary>
internal interface IGeoApiGeometry
{
    GeometryFactory Factory { get; }

    Geometry ToNtsGeometry();
}
