/*
 * Names twelve result layer kinds, numbered 0 to 11 by position, ending with four flows to or from
 * 2D, each directly over a Schacht or a Strassenablauf.
 */
namespace FogProModule.ResultManager.UI.ViewModels
{
    public enum ResultLayerType
    {
        MaxUeberstauvolumen,
        MaxWasserstandUnterGelaende,
        EinstauUeberstau,
        QmaxQvoll,
        AuslastungUnten,
        AuslastungOben,
        MaxWasserstandUnterGelaendeOben,
        MaxWasserstandUnterGelaendeUnten,
        AbflussAn2DDirektUeberSchacht,
        AbflussAn2DDirektUeberStrassenablauf,
        ZuflussVon2DDirektUeberSchacht,
        ZuflussVon2DDirektUeberStrassenablauf,
    }
}
