// Stand-in for the look of the maker's Windows Forms dialogs: a plain form whose title names the dialog and which holds what it was given.
using System.Drawing;
using System.Windows.Forms;

namespace Evdania.Gui.Forms
{
    /// <summary>
    /// A plain window in place of one of the maker's dialogs, which are not part of this build:
    /// the title names the dialog and a line of text says what it holds. It edits nothing.
    /// </summary>
    public class ErsatzForm : Form
    {
        private readonly Label _beschreibung;

        public ErsatzForm(string titel)
        {
            Text = titel;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 120);
            _beschreibung = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = titel
            };
            Controls.Add(_beschreibung);
        }

        /// <summary>The text shown in the window (the dialog's name and what it holds).</summary>
        public string Beschreibung
        {
            get => _beschreibung.Text;
            set => _beschreibung.Text = value;
        }
    }
}
