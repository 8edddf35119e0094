// Stand-in for the maker's licence manager: no licence can be installed here, so every check refuses and the program runs as the demo.
using Evdania.Business.Framework;
using Evdania.Gui.Forms;

namespace Evdania.ProgramManagement
{
    /// <summary>
    /// The licence check. No licence of the maker can be installed in this build, and nothing
    /// (key, file, setting, date or environment) changes that: the program is always the demo,
    /// with no extended licence. The demo limits are enforced by the program itself.
    /// </summary>
    public class LizenzManager
    {
        /// <summary>The elements a licence allows without an extended licence: the demo's.</summary>
        public const int DemoElementLimit = 100;

        public const string Titel = "Lizenz";

        public const string KeineLizenzMeldung = "Keine Lizenz installiert: das Programm läuft als Demoversion.";

        private LizenzManager()
        {
        }

        public static LizenzManager Instance { get; } = new LizenzManager();

        /// <summary>Receives the messages of the licence check.</summary>
        public IMessageReceiver MessageReceiver { get; set; }

        public bool IsDemo => true;

        public bool FogProErweitert => false;

        public int ElementLimitFogPro => DemoElementLimit;

        /// <summary>The licence holder; there is none.</summary>
        public string Kunde => "Keine Lizenz installiert";

        /// <summary>
        /// Checks the licence and reports the result through the message receiver. There is no
        /// licence, so the answer is always false.
        /// </summary>
        public bool ValidateLicence(LizenzAssistentImplementation assistent, object owner)
        {
            MessageReceiver?.ShowMessage(KeineLizenzMeldung, Titel);
            return false;
        }

        /// <summary>Checks the licence; with <paramref name="meldungen"/> the result is reported.</summary>
        public bool ValidateLicence(bool meldungen)
        {
            if (meldungen)
            {
                MessageReceiver?.ShowMessage(KeineLizenzMeldung, Titel);
            }
            return false;
        }

        /// <summary>Shows the licence assistant, which can only tell that no licence is installed.</summary>
        public void StartAssistent(LizenzAssistentImplementation assistent)
        {
            using (ErsatzForm fenster = assistent.ErzeugeFenster(KeineLizenzMeldung))
            {
                fenster.ShowDialog();
            }
        }

        /// <summary>Shows the licence viewer: no licence is installed.</summary>
        public void ShowLizenzViewer()
        {
            using (ErsatzForm fenster = new ErsatzForm(Titel) { Beschreibung = KeineLizenzMeldung })
            {
                fenster.ShowDialog();
            }
        }
    }
}
