// Stand-in for the program's licence assistant: it can install no licence and its window only says that none is installed.
using Evdania.Gui.Forms;

namespace Evdania.ProgramManagement
{
    /// <summary>The licence assistant of the program; its window shows the licence state it is given.</summary>
    public class LizenzAssistentImplementation
    {
        public ErsatzForm ErzeugeFenster(string lizenzStatus)
        {
            return new ErsatzForm("Lizenzassistent") { Beschreibung = lizenzStatus };
        }
    }
}
