/*
 * Creates engine polygons and line segments, plus multipoints or paths compatible with a given
 * shape. It also converts meters into that geometry's units.
 */
using System.Collections.Generic;

namespace Thiessen.CoreGeometry
{
    public interface IEngineGeometryFactory
    {
        IEnginePolygon CreatePolygon();
        IEngineMultipoint CreateCompatibleMultipoint(IEngineGeometry originalShape);
        IEnginePath CreateCompatiblePath(IEngineGeometry originalShape);
        IEngineSegment CreateLineSegment(IEnginePoint start, IEnginePoint end);
        IEnginePolygon CreatePolygon(IEnumerable<CoordinateSystemIgnorantEnginePoint> points);
        double ConvertFromMetersToGeometryUnits(double distanceInMeters, IEngineGeometry geometry);
    }
}
