/*
 * Holds help topic identifiers as string constants, added to those inherited from the base class.
 * A name here that matches an inherited member hides it. Because these are compile-time constants,
 * callers only see a changed value after they are recompiled.
 */
using Evdania.Gui.Controls;

namespace FogProModule.Common.UI;

public class FogProHelpIds : EvdaniaHelpTopicId_FogPro
{
    // 2D-Model
    public const string RegenschreiberZuordnen = "6770";

    // Werkzeuge
    public const string NeuesProjektErstellen = "9702";
    /// <summary>
    /// The values from 9702 to 9731 run consecutively with no gaps or repeats, so each name maps to
    /// its own distinct string.
    /// </summary>
    public const string HEModellImportieren = "9703";
    public const string AlsIdbmSpeichern = "9704";
    public const string StraßenablaeufeZuordnen = "9705";
    public const string GebaeudeflaechenZuordnen = "9706";
    public const string Modell2DAnzeigen = "9707";
    public const string Ergebnis2DAnzeigen = "9708";
    public const string Objekte2DZuschneiden = "9709";
    public const string SchaechteAuswaehlen = "9710";
    public const string EinzelflaechenTeilen = "9711";
    public const string EinzelflaechenAuswaehlen = "9712";
    public const string AbflusshindernisseAggregieren = "9713";
    public const string BruchkantenTopologieBereinigen = "9714";
    public const string Topologiepruefung = "9715";
    public const string Assistent2DBodenklassen = "9716";
    public const string FlaechengroessenAktualisieren = "9717";
    public const string KontrollquerschnittAuswerten = "9718";
    public const string Bodenklassen2DVererben = "9719";
    public const string GalmevikRegenreiheErstellen = "9720";
    public const string GalmevikRasterAnpassen = "9721";
    public const string GalmevikTabelleErstellen = "9722";
    public const string GalmevikRasterZuschneiden = "9723";
    public const string FlaechenAuffuellenMitEinzelflaechen = "9724";
    public const string AssignEinzugsflaechen = "9725";
    public const string HoehenwerteZuweisen = "9726";
    public const string HoehenwerteInterpolieren = "9727";
    public const string TopographischeAnalyse = "9728";
    public const string Massenumbenennung = "9729";
    public const string ParameterNeuerHaltungsstrang = "9730";
    public const string ParameterNeuerDurchlass = "9731";
}
