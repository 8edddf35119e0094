using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;
using Evdania.HE_Editor.Core;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace FogProModule.Project.ObjectDialog
{
    /// <summary>
    /// Öffnet den nichtmodalen Objektdialog. Dabei gibt es zwei Zugangsmethoden:
    /// 1) Eine Oid wird übermittelt und der entsprechende Eintrag in die FogProEntityLayer wird zur Oid gesucht, danach 
    ///    die ID in die Extranentity geholt.
    /// 2) Der Nutzer hat aktiv etwas mit der Karte gemacht, z.B. eine Fläche gezeichnet. Dann werden in einer Runde alle
    ///    FogProEntityLayer geholt und auf ihren DisplayTable hin untersucht. Dann kann die Liste der Treffer in einem Dialog
    ///    angezeigt werden, wenn der Treffer nicht eindeutig ist.
    /// </summary>
    internal class OperationNonModalObjectDialog
    {
        private readonly FogProProject _project;

        public OperationNonModalObjectDialog(FogProProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Für eine OID wird die Id des Extranobjekts gesucht. Dann wird das Extranobjekt geholt und der Objektdialog angezeigt.
        /// </summary>
        /// <param name="mapMember">Karteninhalt</param>
        /// <param name="oid">Oid des Eintrags in diesem Karteninhalt</param>
        public async Task ShowObjektdialogForOid(MapMember mapMember, long oid)
        {
            // -1 marks that no row was found. A real Id of -1 would therefore be reported as
            // missing.
            int id = -1;
            await QueuedTask.Run(() =>
            {
                Table displayTable = null;
                // Only standalone tables and feature layers are handled. Any other map member
                // leaves displayTable null, and Search then throws.
                switch (mapMember)
                {
                    case StandaloneTable standaloneTable:
                        displayTable = standaloneTable.GetTable();
                        break;
                    case FeatureLayer featureLayer:
                        displayTable = featureLayer.GetTable();
                        break;
                }

                List<long> oids = new List<long>
                {
                    oid
                };
                QueryFilter queryFilter = new QueryFilter()
                {
                    ObjectIDs = oids
                };
                // The recycling cursor is fine here because only the first row is read.
                using (RowCursor cursor = displayTable.Search(queryFilter, true))
                {
                    if (cursor.MoveNext())
                    {
                        // The table must have an "Id" field. The conversion throws if its value
                        // cannot be turned into an int.
                        id = Convert.ToInt32(cursor.Current["Id"]);
                    }
                }
            });

            // Both lookups throw instead of failing silently, so callers must handle the
            // exception.
            if (id == -1)
            {
                throw new Exception($"Für die Oid {oid} konnte keine Id gefunden werden.");
            }

            BusinessEntity entity = _project.ExtranSystem.GetById(id);
            if (entity == null)
            {
                throw new Exception($"Für die Id {id} konnte kein Objekt gefunden werden.");
            }

            ShowObjectDialog(entity);
        }

        /// <summary>
        /// Für eine Geometry wird die Id des Extranobjekts gesucht. Dann wird das Extranobjekt geholt und der Objektdialog angezeigt.
        /// Dabei gehen alle FogProEntityLayer und deren DisplayTables intersecten auf die Überlagerung mit der übergebenen Geometry.
        /// Wird genau ein Eintrag gefunden, dann wird der Objektdialog zu diesem Eintrag angezeigt.
        /// Wird kein Eintrag gefunden, passiert gar nichts.
        /// Wird mehr als ein Eintrag gefunden, wird der Nutzer aufgefordert, einen Eintrag auszuwählen.
        /// </summary>
        /// <param name="geometry">Überlagerungsgeometrie</param>
        public async Task ShowObjektdialogForGeometry(Geometry geometry)
        {
            List<BusinessEntity> selectedEntities = null;
            await QueuedTask.Run(() =>
            {
                // Unlike the assignment operation, this searches every FogPro layer.
                ObjectSelectionStrategy selectionStrategy = new ObjectSelectionStrategy(_project.FogProMap.GetCurrentFogProFeatureLayers().Values.ToList(), _project.ExtranSystem);
                selectedEntities = selectionStrategy.GetBusinessEntities(geometry);
            });

            // Holen, was passt
            BusinessEntity entity = null;
            // No hit means no dialog. One hit opens directly. Several hits ask the user, and a
            // cancelled choice opens nothing.
            switch (selectedEntities.Count)
            {
                case 0:
                    return;
                case 1:
                    entity = selectedEntities.First();
                    break;
                default:
                    entity = GetSingleEntityFromUserChoice(selectedEntities);
                    break;
            }

            if (entity == null)
            {
                return;
            }

            ShowObjectDialog(entity);
        }

        /// <summary>
        /// Diese Methode ist nicht notwendig, sondern kann bei Bedarf einmal zur Prüfung des Objektdialogs
        /// genutzt werden.
        /// </summary>
        public void TestObjektdialog()
        {
            // This method is meant for manual testing and opens a selection dialog for any object
            // in the system.
            SelectObjectDialogViewModel viewModel = new SelectObjectDialogViewModel(_project.ExtranSystem);

            SelectObjectDialog form = new SelectObjectDialog(viewModel);
            form.ShowDialog();

            if (viewModel.SelectedEntity == null)
            {
                return;
            }


            BusinessEntity item = viewModel.SelectedEntity;

            var tabellen = EditorManager.Manager.Katalog;

            string typeName = item.GetType().Name;

            KatalogdefinitionTabelle katalogTabelle = tabellen.Tabelle.FirstOrDefault(r => r.Name == typeName);
            if (katalogTabelle != null)
            {
                typeName = katalogTabelle.DisplayName;
            }

            ShowObjectDialog(item);
        }

        private BusinessEntity GetSingleEntityFromUserChoice(List<BusinessEntity> entities)
        {
            ObjectListChoiceViewModel model = new ObjectListChoiceViewModel(_project.FogProMap, entities);
            ObjectListChoiceView form = new ObjectListChoiceView(model)
            {
                Owner = Application.Current.MainWindow
            };
            form.ShowDialog();

            if (model.DialogResult != true)
            {
                return null;
            }

            return model.SelectedItem;
        }

        /// <summary>
        ///  Zeigt den Objektdialog an. Beim Schließen wird über OnObjectDialogClosing das vorherige
        ///  Werkzeug wiederhergestellt.
        /// </summary>
        public static void ShowObjectDialog(BusinessEntity entity)
        {
            // The editor may return either a Windows Forms form or a WPF window, so both close
            // events have to be hooked.
            object dialog = EditorManager.Manager.ShowObjectDialog(entity);

            if (dialog is Form form)
            {
                form.FormClosing += FormOnFormClosing;
            }
            else if (dialog is Window window)
            {
                window.Closing += WindowOnClosing;
            }
        }

        /// <summary>
        /// Bei einem geschlossenen Fenster soll das aktuell verwendete Werkzeug nicht mehr zur Assignment passen.
        /// </summary>
        private static void WindowOnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each handler unsubscribes itself, so one dialog restores the tool only once even if
            // it is shown again.
            OnObjectDialogClosing();

            if (sender is Window window)
            {
                window.Closing -= WindowOnClosing;
            }
        }

        /// <summary>
        /// Bei einem geschlossenen Fenster soll das aktuell verwendete Werkzeug nicht mehr zur Assignment passen.
        /// </summary>
        private static void FormOnFormClosing(object sender, FormClosingEventArgs e)
        {
            OnObjectDialogClosing();

            if (sender is Form form)
            {
                form.FormClosing -= FormOnFormClosing;
            }
        }

        /// <summary>
        /// The tool is restored only if the assignment tool is still active. If the user has
        /// already switched tools, that choice is kept.
        /// </summary>
        private static void OnObjectDialogClosing()
        {
            // Assignment-Operation beenden (ganz egal, ob sie aktiv ist, oder nicht)
            if (FrameworkApplication.CurrentTool == "FogProModule_MenuItems_MapToolAssignmentFromObjectDialog")
            {
                // This depends on ToolBefore, which StartAssignment saved when it activated the
                // tool.
                FrameworkApplication.SetCurrentToolAsync(DrawingTools.MapToolAssignmentFromObjectDialog.ToolBefore);
            }
        }
    }

}
