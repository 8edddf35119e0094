// Stand-in for the maker's model overview dialog: a plain form titled "Modellübersicht" holding the system it shows.
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core
{
    public class FrmUebersicht : ErsatzForm
    {
        public FrmUebersicht(ExtranSystem system) : base("Modellübersicht")
        {
            System = system;
            Beschreibung = "Modellübersicht: der Dialog des Herstellers ist hier nicht vorhanden.";
        }

        public ExtranSystem System { get; }
    }
}
