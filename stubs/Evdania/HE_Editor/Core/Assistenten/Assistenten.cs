// Stand-in for the maker's assistants for risk classes, catchments and single inflows (Windows Forms): plain forms whose titles name the assistant.
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core.Assistenten
{
    public class FrmRisikoklassenAssistent : ErsatzParameterdialog
    {
        public FrmRisikoklassenAssistent() : base("Assistent Risikoklassen")
        {
        }
    }

    public class FrmEinzugsgebietAssistent : ErsatzParameterdialog
    {
        public FrmEinzugsgebietAssistent() : base("Assistent Trockenwetter-Einzugsgebiete")
        {
        }
    }

    public class FrmEinleiterAssistent : ErsatzParameterdialog
    {
        public FrmEinleiterAssistent() : base("Assistent Einzeleinleiter")
        {
        }
    }

    public class FrmSubGraphAssistent : ErsatzParameterdialog
    {
        public FrmSubGraphAssistent() : base("Assistent Einzugsgebiete")
        {
        }
    }
}
