using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.Utils;
using FogProModule.Project.ObjectDialog;
using Evdania.HE_Editor.Core;
using Evdania.IO;
using System.Windows.Forms;

namespace FogProModule.Project.ExtranOperations
{
    abstract class BaseOperation
    {
        protected readonly FogProProject _project;

        /// <summary>
        ///  Manche Operationen sind sehr schnell und sollen keine Fortschrittsanzeige einblenden.
        /// </summary>
        protected abstract bool ShowProgressBar { get; }

        protected BaseOperation(FogProProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Vor der eigentlichen Ausführung wird die Objektdialogaktion unterbunden und ein Rückgängig-Punkt
        /// aufgenommen. Dann die Operation ausgeführt und das Ergebnis im Kartenmodell eingebucht.
        /// </summary>
        public async Task Execute()
        {
            using FogProCustomActionSuspend suspender = new();

            // Without a project, only Prepare and the inner operation run. No undo point is
            // recorded and no sync happens.
            if (_project != null)
            {
                await _project.BeforeExtranOperation();
            }

            // Prepare runs after the undo point is recorded, so its changes can be undone too.
            Prepare();

            // The inner operation runs while ResourceSwitcher is alive, and it is disposed before
            // the project is updated.
            using (new ResourceSwitcher())
            {
                ExecuteInnerOperation();
            }

            if (_project != null)
            {
                IFogProProgressor progressor = !ShowProgressBar ? new DummyProgressor() : new RootProgressor(Properties.Resources.DatenbankAktualisieren, false);
                await _project.AfterExtranOperation(GetOperationName(), progressor);

                // Additional syncs run only after AfterExtranOperation has updated the map model.
                await AdditionalSyncs();
            }
        }

        /// <summary>
        ///  Einige Operationen führen danach noch einmal eine Synchronisierung aktueller Projektzustände aus
        ///  z.B. die Rechennetzerstellung aus bisher nicht verbundenen Rechennetzelementen.
        /// </summary>
        protected virtual Task AdditionalSyncs()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Eine Methode, die einmalig bei den abgeleiteten Klassen etwas ausführen kann.
        /// </summary>
        protected virtual void Prepare()
        {
        }

        protected abstract void ExecuteInnerOperation();
        protected abstract string GetOperationName();

        /// <summary>
        /// The form is disposed as soon as the modal dialog returns.
        /// </summary>
        protected void ShowDialog(string typeName)
        {
            using (Form form = EditorManager.Manager.CreateDialog(typeName))
            {
                EditorManager.Manager.ShowModalDialog(form);
            }
        }
    }
}
