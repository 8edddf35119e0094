using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.MenuItems;
using FogProModule.DrawingTools;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;
using System.Windows;
using Action = System.Action;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using Evdania.Gui.Controls.Events;
using FogProModule.Common.ProgressBars;

namespace FogProModule.Project.ObjectDialog
{
    /// <summary>
    ///  In dieser Klasse wird das Verhalten geregelt, das der ObjektDialog bei bestimmten Aktionen haben soll.
    /// </summary>
    internal class FogProObjectDialogCustomActions : IObjektDialogCustomActions
    {
        readonly FogProProject _project;
        private bool _isSuspended;

        public FogProObjectDialogCustomActions(FogProProject project)
        {
            _project = project;
        }

        private object Objekt { get; set; }
        private string Property { get; set; }

        /// <summary>
        /// Returns true only when this call opened a new interaction. While suspended, or while
        /// another interaction is open, it returns false.
        /// </summary>
        public bool UserInteractionStarted(object objekt, string propertyOrActionDescription)
        {
            if (_isSuspended)
            {
                return false;
            }

            // Only one interaction is tracked at a time; while another object or property is still
            // open, this returns false and no new undo point is recorded.
            if (Objekt == null && string.IsNullOrEmpty(Property))
            {
                // The undo point is awaited on a worker task and the calling thread blocks until
                // it exists, so it is in place before the dialog changes the object.
                var task = Task.Run(async () =>
                {
                    // Aufnahme eines Rückgängig-Punktes und Änderung der Comboboxitems in der UI, diese Aktionen sind
                    // unabhängig von der Tatsache, welche Operation danach durchgeführt wird
                    await _project.BeforeExtranOperation();
                });
                task.Wait();

                // Remembering object and property pairs this start with the matching
                // UserInteractionEnded call.
                Objekt = objekt;
                Property = propertyOrActionDescription;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Completes the operation only when object and property match the pending start. Calls
        /// that don't match are ignored and leave the pending state as it is.
        /// </summary>
        public void UserInteractionEnded(object objekt, string property, string actionDescription)
        {
            if (_isSuspended)
            {
                return;
            }

            // The objects are compared by reference, and the property by string value.
            if (Objekt == objekt && Property == property)
            {
                // No progress bar is shown for single dialog edits.
                IFogProProgressor progressor = new DummyProgressor();
                var task = Task.Run(async () =>
                {
                    await _project.AfterExtranOperation(actionDescription, progressor);
                });
                task.Wait();

                // Clearing both fields lets the next UserInteractionStarted open a new
                // interaction.
                Objekt = null;
                Property = null;
            }
        }

        /// <summary>
        /// Hands the target type and callback to the map tool through static fields. Only one
        /// assignment can be pending, and a second call replaces the first.
        /// </summary>
        public void StartAssignment<T>(Action<T> assignmentAction) where T : BusinessEntity
        {
            if (_isSuspended)
            {
                return;
            }

            // Zustand des Assignment Operationmenüpunkts abfragen und den aktuellen Zustand sichern, damit man danach wieder dorthin kommt
            MapToolAssignmentFromObjectDialog.ToolBefore = FrameworkApplication.CurrentTool;

            // Registriere das Zuordnungsziel
            MapToolAssignmentFromObjectDialog.TypeToAssign = typeof(T);

            // The tool delivers a BusinessEntity. The cast assumes it picked only objects
            // assignable to T, and any other object throws InvalidCastException.
            MapToolAssignmentFromObjectDialog.AssignmentAction = be =>
            {
                assignmentAction.Invoke((T)(object)be);
            };

            // Aktiviere das Werkzeug
            FrameworkApplication.SetCurrentToolAsync("FogProModule_MenuItems_MapToolAssignmentFromObjectDialog");
        }
        /// <summary>
        /// Shows the hint before the tool is activated, so the user reads it before clicking the
        /// map.
        /// </summary>
        public void StartAssignment<T>(Action<T> assignmentAction, string message) where T : BusinessEntity
        {
            if (_isSuspended)
            {
                return;
            }

            MessageBox.Show(message, Properties.Resources.Auswahl, MessageBoxButton.OK, MessageBoxImage.Information);

            StartAssignment(assignmentAction);
        }

        /// <summary>
        /// Like StartAssignment, the callback is stored statically, so a later call replaces a
        /// pending one.
        /// </summary>
        public void StartPickingCoordinate(Action<double, double> coordinatesAction, string objectDescription)
        {
            if (_isSuspended)
            {
                return;
            }

            // Zustand des Assignment Operationmenüpunkts abfragen und den aktuellen Zustand sichern, damit man danach wieder dorthin kommt
            MapToolPickCoordinatesFromObjectDialog.ToolBefore = FrameworkApplication.CurrentTool;
            // The callback receives the picked X and Y coordinates.
            MapToolPickCoordinatesFromObjectDialog.SetCoordinatesAction = coordinatesAction;
            MapToolPickCoordinatesFromObjectDialog.ObjectDescription = objectDescription;

            // Aktiviere das Werkzeug
            FrameworkApplication.SetCurrentToolAsync("FogProModule_MenuItems_MapToolPickCoordinatesFromObjectDialog");
        }

        /// <summary>
        ///  Unterdrücken sämtlicher Dialoge
        /// </summary>
        public void Suspend()
        {
            // While suspended, every entry point returns at once without recording undo points or
            // switching tools.
            _isSuspended = true;
        }

        /// <summary>
        ///  Unterdrückung von Dialogen aufheben
        /// </summary>
        public void Resume()
        {
            _isSuspended = false;
        }
    }
}
