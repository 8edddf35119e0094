// Stand-in for the maker's window library registering its object dialogs with the editor core (EditorManager).
using System;
using System.Runtime.CompilerServices;
using Evdania.Gui.Controls.Events;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;

namespace evdania.Gui.Wpf.Windows
{
    /// <summary>
    /// When this library is loaded it gives the editor core its object dialogs, unless the
    /// program has set its own. Only on Windows: elsewhere no window can be shown, and the
    /// libraries of the window system are not there to load.
    /// </summary>
    internal static class DialogRegistrierung
    {
        // The library has no other moment at which it is told that the editor core is in use.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void BeimLaden()
        {
            if (OperatingSystem.IsWindows())
            {
                Registrieren(EditorManager.Manager);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Registrieren(EditorManager manager)
        {
            manager.WpfDialogFactory ??= type => new ObjectDialog(type, manager.ExtranSystem, CustomActions(manager));
            manager.ObjectDialogFactory ??= entity => new ObjectDialog(entity, CustomActions(manager));
        }

        private static IObjektDialogCustomActions CustomActions(EditorManager manager)
        {
            return (manager.ObjectDialogCustomActionsFactory as IObjectDialogCustomActionsFactory)?.Create();
        }
    }
}
