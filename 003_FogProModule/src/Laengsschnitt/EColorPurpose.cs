/*
 * Names the drawing roles, such as calculation runs, connections and hatching, that a color is
 * chosen for.
 */
namespace FogProModule.Laengsschnitt
{
    internal enum EColorPurpose
    {
        ElemColor,
        Rechenlauf,
        RechenlaufTrocken,
        GelaendeVerbindung,
        DeckelhoehenVerbindung,
        SchraffurWasserstand,
        SchraffurProfil,
        BezugshoehenVerbindung
    }
}
