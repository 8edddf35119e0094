// Stand-in for the maker's help viewer: the maker's help file is not available, so it reports the topic it was asked to show.
using System;
using System.Windows.Forms;
using Evdania.IO.Logger;

namespace Evdania.Gui.Controls
{
    /// <summary>
    /// Opens the help at a topic. The maker's help file is not part of this build: the request is
    /// reported on the console and in the log, naming the topic.
    /// </summary>
    public static class EvdaniaHelp
    {
        public static void ShowHelp(string topicId)
        {
            Melden($"Hilfe angefordert: Thema {topicId}");
        }

        public static void ShowHelp(HelpNavigator navigator, string topicId)
        {
            Melden($"Hilfe angefordert: Thema {topicId} ({navigator})");
        }

        private static void Melden(string text)
        {
            string meldung = text + " – die Hilfe des Herstellers ist hier nicht vorhanden.";
            Console.WriteLine(meldung);
            Log.Message(meldung);
        }
    }

    /// <summary>Base of the topic id lists of the programs (constants, one per topic).</summary>
    public class EvdaniaHelpTopicId_FogPro
    {
    }

    /// <summary>Topic ids of the HYSTEM-EXTRAN help.</summary>
    public static class EvdaniaHelpTopicId_HystemExtran
    {
        public const string Willkommen = "Willkommen";
    }
}
