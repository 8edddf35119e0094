using System.Collections.Generic;
using Thiessen.Construction.Components;

namespace Thiessen.CoreGeometry
{
    /// <summary>
    /// Chain of segments with end points.
    /// </summary>
    public interface IEnginePolyline : IEngineGeometry
    {
        double Length { get; }
        IEnginePoint FromPoint { get; }
        IEnginePoint ToPoint { get; }
        IEnumerable<IEngineSegment> ToSegments();
        bool IsEqualToPolyline(IEnginePolyline otherPolyline);
        SimplifiedPolyline ConvertToSimplifiedPolyline();

        /// <summary>
        /// Returns a collection of crossing points of two polylines.
        /// Null is returned if this polyline and other one do not cross.
        /// </summary>
        /// <param name="other">The other polyline.</param>
        /// <returns>A collection of crossing points of two polylines.
        /// Null is returned if this polyline and other one do not cross.</returns>
        IEnumerable<IEnginePoint> GetCrossingPoints(IEnginePolyline other);
        /// <summary>
        /// The distance is returned through the out parameter.
        /// </summary>
        IEnginePoint GetSelfDisposableClosestCurvePoint(IEnginePoint point, out double distance);

        //That operation usually works in place, probably it does not create a new polyline. WARNING!
        void SplitAtPointIfRequired(IEnginePoint point, double tolerance);

        /// <summary>
        /// True when the polyline is a single segment.
        /// </summary>
        bool IsConsistingOfSingleSegment { get; }
        IEnginePolygon Buffer(double distance);

        bool IsCrossingPolyline(IEnginePolyline otherPolyline);
    }
}
