/*
 * Matches the first five members of EAssignValueSourceTypes by name and position, but has no Dgm.
 */
namespace FogProModule.Tools
{
    internal enum EAssignValueTargetTypes
    {
        None,
        Deckelhoehe,
        Gelaendehoehe,
        Sohlhoehe,
        Haltungssohle
    }
}
