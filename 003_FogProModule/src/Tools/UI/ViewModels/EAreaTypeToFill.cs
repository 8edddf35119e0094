/*
 * Selects whether an Einzugsflaeche or a Modellgrenze area is filled.
 */
namespace FogProModule.Tools.UI.ViewModels
{
    public enum EAreaTypeToFill
    {
        Einzugsflaeche,
        Modellgrenze
    }
}
