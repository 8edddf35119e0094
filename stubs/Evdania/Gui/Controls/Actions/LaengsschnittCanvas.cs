// Stand-in for the maker's longitudinal section drawing canvas: a plain WPF canvas holding the section it shows.
using System.Windows.Controls;
using Evdania.Extran.Data.DataObjects;

namespace Evdania.Gui.Controls.Actions
{
    /// <summary>
    /// A plain canvas in place of the maker's longitudinal section view; it holds the section
    /// (none until one is given) and draws nothing itself.
    /// </summary>
    public class LaengsschnittCanvas : Canvas
    {
        public GipsLaengsschnittDO Laengsschnitt { get; set; }
    }
}
