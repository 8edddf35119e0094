/*
 * Point-in-triangle test by orientation signs. The corners' turn direction is computed once, and
 * Contains accepts a point only when it makes that same turn with all three edges. A degenerate
 * triangle contains nothing, and points on an edge count as outside.
 */
using FogProModule.Common;
using System;

namespace FogProModule.GALMEVIKTools;
internal class Triangle
{

    public Triangle(IPoint2D A, IPoint2D B, IPoint2D C)
    {
        _A = A;
        _B = B;
        _C = C;

        _orientation = GetTriangleOrientation(_A, _B, _C);
    }

    public bool Contains(IPoint2D P)
    {
        if (_orientation == EOrientation.Colinear)
        {
            return false;
        }
        EOrientation newOrientationAB = GetTriangleOrientation(P, _A, _B);
        EOrientation newOrientationBC = GetTriangleOrientation(P, _B, _C);
        EOrientation newOrientationCA = GetTriangleOrientation(P, _C, _A);
        return newOrientationAB == _orientation && newOrientationBC == _orientation && newOrientationCA == _orientation;
    }

    private EOrientation GetTriangleOrientation(IPoint2D p, IPoint2D q, IPoint2D r)
    {
        // Sign of the cross product. For example, A(0,0), B(1,0) and C(0,1) give 0*(-1) - 1*1 =
        // -1, which is Counterclockwise. Magnitudes within 1e-12 count as colinear.
        double val = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);
        if (Math.Abs(val) <= 1e-12)
        {
            return EOrientation.Colinear;
        }
        return (val > 0) ? EOrientation.Clockwise : EOrientation.Counterclockwise; // clock or counterclock wise
    }

    private readonly IPoint2D _A;
    private readonly IPoint2D _B;
    private readonly IPoint2D _C;
    private readonly EOrientation _orientation;

    public EOrientation Orientation { get => _orientation; }
}
