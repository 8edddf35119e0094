// Stand-in for the maker's data takeover dialog (import of a GIS data set into the model): a plain form whose title names it.
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core.Datenuebernahme
{
    public class FrmDatenuebernahme : ErsatzParameterdialog
    {
        public FrmDatenuebernahme() : base("Datenübernahme")
        {
        }
    }
}
