using Evdania.HE_Editor.Core;
using System;

namespace FogProModule.Project.ObjectDialog
{
    /// <summary>
    /// Diese Klasse sollte verwendet werden, um die benutzerdefinierten Aktionen im EvdaniaObjektDialog temporär
    /// zu unterdrücken. Dazu muss die Instanz dieser Klasse mit "using" gerahmt sein. Durch den Dispose-Aufruf
    /// werden die benutzerdefinierten Aktionen reaktiviert.
    /// </summary>
    internal class FogProCustomActionSuspend : IDisposable
    {
        private readonly FogProObjectDialogCustomActions? _customActions;

        /// <summary>
        /// Initialisiert eine neue Instanz dieser Klasse unter Verwendung der <see cref="ObjectDialogCustomActionsFactory"/><br/>
        /// und unterdrückt die benutzerdefinierten Aktionen im EvdaniaObjektDialog.
        /// </summary>
        public FogProCustomActionSuspend()
        {
            // If the editor has no custom-actions factory, or its instance is null, nothing is
            // suspended and Dispose does nothing.
            _customActions = ((FogProObjectDialogCustomActionsFactory)EditorManager.Manager.ObjectDialogCustomActionsFactory)?.Instance;
            _customActions?.Suspend();
        }

        /// <summary>
        /// Initialisiert eine neue Instanz dieser Klasse und unterdrückt die benutzerdefinierten Aktionen im EvdaniaObjektDialog.
        /// </summary>
        /// <param name="customActions">Die <see cref="FogProObjectDialogCustomActions"/>-Instanz, deren benutzerdefinierte Aktionen unterdrückt werden sollen.</param>
        /// <remarks>Eine Überladung des Konstruktors wird vorrangig bei nicht deterministischer Verfügbarkeit der <see cref="ObjectDialogCustomActionsFactory"/> benötigt.</remarks>
        public FogProCustomActionSuspend(FogProObjectDialogCustomActions customActions)
        {
            _customActions = customActions;
            _customActions?.Suspend();
        }

        /// <summary>
        /// Die im Konstruktor unterdrückten benutzerdefinierten Aktionen des EvdaniaObjektDialog <em>werden</em> reaktiviert.
        /// </summary>
        public void Dispose()
        {
            // Resumes only what this instance suspended; with a null instance both constructor and
            // Dispose do nothing.
            _customActions?.Resume();
        }
    }
}
