// Stand-in for the maker's parameter and object dialogs (Windows Forms): plain forms whose titles name the dialog, over the system open in the editor.
using Evdania.Gui.Forms;

namespace Evdania.HE_Editor.Core
{
    /// <summary>
    /// Each dialog form is created without arguments and passes only its fixed title to
    /// ErsatzParameterdialog. That base reads EditorManager.Manager.ExtranSystem once when
    /// constructed and shows the title with a note that the maker's dialog is not present; nothing
    /// is edited.
    /// </summary>
    public class FrmTeileinzugsgebiet : ErsatzParameterdialog
    {
        public FrmTeileinzugsgebiet() : base("Teileinzugsgebiete")
        {
        }
    }

    public class FrmZeitmuster : ErsatzParameterdialog
    {
        public FrmZeitmuster() : base("Zeitmuster")
        {
        }
    }

    public class FrmProfilListe : ErsatzParameterdialog
    {
        public FrmProfilListe() : base("Profillisten")
        {
        }
    }

    public class FrmRegenreihe : ErsatzParameterdialog
    {
        public FrmRegenreihe() : base("Regenreihen")
        {
        }
    }

    public class FrmSegmentklasse : ErsatzParameterdialog
    {
        public FrmSegmentklasse() : base("Segmentklassen")
        {
        }
    }

    public class FrmBodenklasse2D : ErsatzParameterdialog
    {
        public FrmBodenklasse2D() : base("Bodenklassen 2D")
        {
        }
    }

    public class FrmModellgeneratorparametersatz : ErsatzParameterdialog
    {
        public FrmModellgeneratorparametersatz() : base("Parametersatz Modellgenerator")
        {
        }
    }

    public class FrmHystemParametersatz : ErsatzParameterdialog
    {
        public FrmHystemParametersatz() : base("Parametersatz HYSTEM")
        {
        }
    }

    public class FrmExtranParametersatz : ErsatzParameterdialog
    {
        public FrmExtranParametersatz() : base("Parametersatz EXTRAN")
        {
        }
    }

    public class FrmZebevParametersatz : ErsatzParameterdialog
    {
        public FrmZebevParametersatz() : base("Parametersatz ZEBEV")
        {
        }
    }

    public class FrmExtran2DParametersatz : ErsatzParameterdialog
    {
        public FrmExtran2DParametersatz() : base("Parametersatz EXTRAN 2D")
        {
        }
    }

    public class FrmRegenraster : ErsatzParameterdialog
    {
        public FrmRegenraster() : base("Regenraster")
        {
        }
    }

    public class FrmProfil : ErsatzParameterdialog
    {
        public FrmProfil() : base("Profile")
        {
        }
    }

    public class FrmGerinne : ErsatzParameterdialog
    {
        public FrmGerinne() : base("Gerinne")
        {
        }
    }

    public class FrmEvdaniaLaengsschnittConfiguration : ErsatzParameterdialog
    {
        public FrmEvdaniaLaengsschnittConfiguration() : base("Längsschnitt-Konfiguration")
        {
        }
    }

    public class FrmGruppe : ErsatzParameterdialog
    {
        public FrmGruppe() : base("Gruppen")
        {
        }
    }

    public class FrmSchacht : ErsatzParameterdialog
    {
        public FrmSchacht() : base("Schächte")
        {
        }
    }
}
