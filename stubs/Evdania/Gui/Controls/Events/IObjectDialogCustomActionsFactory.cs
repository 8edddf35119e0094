// Stand-in for the maker's factory interface that gives each object dialog the program's custom actions.
using Evdania.Gui.Forms;

namespace Evdania.Gui.Controls.Events
{
    /// <summary>Gives an object dialog the program's behaviour for its actions.</summary>
    public interface IObjectDialogCustomActionsFactory
    {
        IObjektDialogCustomActions Create();
    }
}
