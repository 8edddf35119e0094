// Stand-in for the maker's search dialog of the network view: a plain form titled "In Netzansicht suchen" holding the view it searches.
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core
{
    public class FrmInNetzansichtSuchen : ErsatzForm
    {
        public FrmInNetzansichtSuchen(IEvdaniaSucheInNetzansicht netzansicht) : base("In Netzansicht suchen")
        {
            Netzansicht = netzansicht;
            Beschreibung = "In Netzansicht suchen: der Dialog des Herstellers ist hier nicht vorhanden.";
        }

        /// <summary>The network view that the search would look in.</summary>
        public IEvdaniaSucheInNetzansicht Netzansicht { get; }
    }
}
