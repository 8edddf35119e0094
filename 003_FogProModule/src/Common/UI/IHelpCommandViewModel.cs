/*
 * Lets a view model expose a single command for showing help.
 */
using System.Windows.Input;

namespace FogProModule.Common.UI
{
    internal interface IHelpCommandViewModel
    {
        ICommand HelpCommand { get; }
    }
}
