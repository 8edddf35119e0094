/*
 * Segment owned by a parent ID, with FortuneVector ends, extent, length and an engine segment. It
 * makes representing points, tells whether there are several, and returns the first and last of
 * them.
 */
using Thiessen.Core.Classic.Diagrams;
using Thiessen.Core.Classic.Fortune;
using Thiessen.CoreGeometry;

namespace Thiessen
{
    public interface IThiessenSegment
    {
        int ParentID { get; }
        FortuneVector From { get; }
        FortuneVector To { get; }
        Extent GetExtent();
        double GetLength();
        bool RepresentedBySeveralPoints { get; }
        IEngineSegment Segment { get; }
        void MakeSimpleRepresentingPoints();
        double GetDistanceToPoint(FortuneVector point);
        IEnginePoint QueryFirstRepresentingPoint();
        IEnginePoint QueryLastRepresentingPoint();
    }
}
