/*
 * Names three orientation outcomes, colinear, clockwise and counterclockwise, with explicit values
 * zero to two.
 */
namespace FogProModule.GALMEVIKTools
{
    internal enum EOrientation
    {
        Colinear = 0,
        Clockwise = 1,
        Counterclockwise = 2
    }
}
