/*
 * Lists the six kinds of source object used by manual assignment.
 */
namespace FogProModule.ManualAssignment
{
    public enum ESourceType
    {
        Einzugsflaeche,
        Einzelflaeche,
        Regenwasserbehandlung,
        Einzeleinleiter,
        Aussengebiet,
        Strassenablauf
    }
}
