/*
 * Engine path of segments with end points, a length and indexed segment access. It is edited by
 * adding, inserting or replacing segments, by joining another path at either end, by reversing
 * orientation, or by generalizing with a tolerance.
 */
using System.Collections.Generic;

namespace Thiessen.CoreGeometry
{
    public interface IEnginePath : IEngineGeometry
    {
        IEnginePoint FromPoint { get; }
        IEnginePoint ToPoint { get; }
        double Length { get; }
        int SegmentCount { get; }
        IEngineSegment GetSegment(int index);
        void ReverseOrientation();
        void AddSegment(IEngineSegment segment);
        void InsertSegment(int beforeIndex, IEngineSegment segment);
        void AppendPathToBeginning(IEnginePath otherPath);
        void AppendPathToEnd(IEnginePath otherPath);
        IEnumerable<IEnginePoint> ToPoints();
        void Generalize(double tolerance);
        void ReplaceSegments(int segmentIndex, int segmentsToRemoveCount, params IEngineSegment[] newSegments);
    }
}
