/*
 * Engine segment with settable end points and a length. It measures distance to a FortuneVector or
 * an engine point and returns points at an absolute or relative distance. It also splits at an
 * absolute distance into two out segments.
 */
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.CoreGeometry
{
    public interface IEngineSegment : IEngineGeometry
    {
        double Length { get; }
        IEnginePoint FromPoint { get; set; }
        IEnginePoint ToPoint { get; set; }
        double GetDistanceToPoint(FortuneVector point);
        double GetDistanceToPoint(IEnginePoint point);
        IEnginePoint CreateCompatiblePoint();
        IEnginePoint GetPointAtAbsoluteDistance(double distance);
        IEnginePoint GetPointAtRelativeDistance(double distance);
        bool IsLineSegment { get; }
        void SplitAtAbsoluteDistance(double distance, out IEngineSegment fromSegment, out IEngineSegment toSegment);
    }
}
