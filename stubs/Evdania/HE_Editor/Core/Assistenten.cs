// Stand-in for the maker's assistants for parameters and time patterns (Windows Forms): plain forms whose titles name the assistant.
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core
{
    /// <summary>
    /// Each assistant form is created without arguments and passes only its fixed title to
    /// ErsatzParameterdialog, which reads the editor's open system when constructed and edits
    /// nothing.
    /// </summary>
    public class FrmAbflussParameterAssistent : ErsatzParameterdialog
    {
        public FrmAbflussParameterAssistent() : base("Assistent Abflussparameter")
        {
        }
    }

    public class FrmAbflussKonzParameterAssistent : ErsatzParameterdialog
    {
        public FrmAbflussKonzParameterAssistent() : base("Assistent Abflusskonzentrationsparameter")
        {
        }
    }

    public class FrmBodenklassenAssistent : ErsatzParameterdialog
    {
        public FrmBodenklassenAssistent() : base("Assistent Bodenklassen")
        {
        }
    }

    public class FrmVerdunstungsAssistent : ErsatzParameterdialog
    {
        public FrmVerdunstungsAssistent() : base("Assistent Verdunstung")
        {
        }
    }

    public class FrmZeitmusterAssistent : ErsatzParameterdialog
    {
        public FrmZeitmusterAssistent() : base("Assistent Zeitmuster")
        {
        }
    }

    public class FrmIndividualKonzeptAssistent : ErsatzParameterdialog
    {
        public FrmIndividualKonzeptAssistent() : base("Assistent Individualkonzept")
        {
        }
    }

    public class FrmPauschalKonzeptAssistent : ErsatzParameterdialog
    {
        public FrmPauschalKonzeptAssistent() : base("Assistent Pauschalkonzept")
        {
        }
    }

    public class FrmMehrfachzuweisung : ErsatzParameterdialog
    {
        public FrmMehrfachzuweisung() : base("Mehrfachzuweisung")
        {
        }
    }
}
