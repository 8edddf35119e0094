/*
 * Names four interpolation targets plus None, which takes value zero by position.
 */
namespace FogProModule.Tools
{
    public enum EInterpolationTargetTypes
    {
        None,
        Schachtsohle,
        Deckelhoehe,
        Haltungssohle,
        Haltungsscheitel
    }
}
