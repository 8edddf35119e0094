// Stand-in for the maker's model rain assistant (Windows Forms): a plain form whose title names the assistant.
using Evdania.Gui.Forms;

namespace Evdania.Regen.Assistent
{
    public class FrmMainAssistent : ErsatzParameterdialog
    {
        public FrmMainAssistent() : base("Assistent Modellregen")
        {
        }
    }
}
