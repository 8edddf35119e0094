// Stand-in for the common shape of the maker's parameter dialogs and assistants: a plain form over the system open in the editor.
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;

namespace Evdania.Gui.Forms
{
    /// <summary>
    /// A plain window in place of one of the maker's parameter dialogs or assistants. Like them it
    /// is created without arguments and works on the system open in the editor, which it holds.
    /// </summary>
    public class ErsatzParameterdialog : ErsatzForm
    {
        public ErsatzParameterdialog(string titel) : base(titel)
        {
            System = EditorManager.Manager.ExtranSystem;
            Beschreibung = $"{titel}: der Dialog des Herstellers ist hier nicht vorhanden.";
        }

        /// <summary>The system open in the editor when the dialog was created.</summary>
        public ExtranSystem System { get; }
    }
}
