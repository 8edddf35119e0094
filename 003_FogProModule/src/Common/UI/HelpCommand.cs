/*
 * A relay command that opens the help topic given at construction; its command parameter is
 * ignored.
 */
using FogProModule.Common.UI;

namespace FogProModule.Common.UI;

internal class HelpCommand(string helpId) : RelayCommand(_ => FogProHelp.ShowHelp(helpId));
