// Stand-in for the maker's problem report dialog: a plain form titled "Problembericht" holding the log file it would send.
using Evdania.Gui.Forms;

namespace Evdania.ProgramManagement
{
    public class FrmProblembericht : ErsatzForm
    {
        public FrmProblembericht(string logDatei, bool logDateiAnhaengen) : base("Problembericht")
        {
            LogDatei = logDatei;
            LogDateiAnhaengen = logDateiAnhaengen;
            Beschreibung = $"Problembericht: der Dialog des Herstellers ist hier nicht vorhanden. Logdatei: {logDatei}";
        }

        public string LogDatei { get; }

        public bool LogDateiAnhaengen { get; }
    }
}
