/*
 * Mutable two-dimensional point with settable X and Y coordinates.
 */
namespace FogProModule.Common {
    internal interface IPoint2D {
        double X { get; set; }
        double Y { get; set; }
    }
}
