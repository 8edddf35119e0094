// Stand-in for the maker's colour picker control of the network view: a plain, empty control.
using System.Windows.Forms;

namespace Evdania.Gui.Controls
{
    /// <summary>A plain control in place of the maker's colour picker.</summary>
    public class CtrlColorPicker : UserControl
    {
    }
}
