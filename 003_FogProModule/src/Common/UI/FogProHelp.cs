using Evdania.Gui.Controls;

namespace FogProModule.Common.UI;

public static class FogProHelp
{
    /// <summary>
    /// Forwards the topic id unchanged to EvdaniaHelp.
    /// </summary>
    public static void ShowHelp(string helpString)
    {
        EvdaniaHelp.ShowHelp(helpString);
    }
}
