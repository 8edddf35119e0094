/*
 * Opens a modal object dialog for one business entity, chosen in one of three ways: through a
 * selection dialog, by looking up the "Id" field of a map row by its object ID, or by a spatial
 * query on a geometry with a choice list when several entities match. Each public entry point
 * stores the chosen entity in the shared _entity field, calls the base Execute, and then resets
 * the field to null. ExecuteInnerOperation and GetOperationName both read _entity, so it must be
 * set before Execute is called.
 */
using ArcGIS.Desktop.Mapping;
using Extran.Data;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using Evdania.Business.Framework;
using Evdania.HE_Editor.Core;

namespace FogProModule.Project.ExtranOperations
{
    internal class OperationObjektdialog : BaseOperation
    {
        public OperationObjektdialog(FogProProject project) : base(project) { }

        protected override bool ShowProgressBar => false;

        protected Evdania.Business.Framework.BusinessEntity _entity;

        protected override void ExecuteInnerOperation()
        {
            _entity.ShowModalDialog();
        }

        protected override string GetOperationName()
        {
            // The switcher lives until the method returns, so it covers both the display-name
            // lookup and the resource string read.
            using var disposable = new Common.Utils.ResourceSwitcher();

            var tableDisplayName = _entity.GetDisplayName(string.Empty);

            return $"{Properties.Resources.Objektdialog} {tableDisplayName} {_entity.Name}";
        }

        /// <summary>
        /// Zeigt den ObjektDialog nach Auswahl im <see cref="ObjectDialog.Views.SelectObjectDialog"/>
        /// in einem modalen Dialog
        /// </summary>
        public async Task TestObjektdialog()
        {
            var viewModel = new SelectObjectDialogViewModel(_project.ExtranSystem);
            var dlg = new SelectObjectDialog(viewModel);
            dlg.ShowDialog();

            // Wurde ein Eintrag selektiert?
            if (viewModel.SelectedEntity == null)
            {
                return;
            }

            _entity = viewModel.SelectedEntity;

            var katalog = EditorManager.GetInstance().Katalog;
            var tableName = _entity.GetType().Name;
            var katalogItem = katalog.Tabelle.FirstOrDefault(r => r.Name == tableName);
            if(katalogItem != null)
            {
                tableName = katalogItem.DisplayName;
            }

            await Execute();
            // Clearing the field keeps a later call from reusing this entity.
            _entity = null;
        }

        public async Task ShowObjektdialogForOid(MapMember mapMember, long oid)
        {
            // ID aus OID holen
            int id = -1;
            // Table and cursor access is done inside QueuedTask.Run, the ArcGIS Pro worker thread,
            // and the method waits for it before checking the result.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                ArcGIS.Core.Data.Table? table = null;
                if (mapMember is StandaloneTable standaloneTable)
                {
                    table = standaloneTable.GetTable();
                }
                else if (mapMember is FeatureLayer featureLayer)
                {
                    table = featureLayer.GetTable();
                }

                // OBJECTID in RowObject suchen
                var oidsCollection = new List<long>() { oid };
                ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter()
                {
                    ObjectIDs = oidsCollection
                };
                // The object-ID filter holds a single ID, so only the first row is read. With
                // recycling set to true, the cursor reuses one row object for each row it returns.
                using var rowCursor = table.Search(queryFilter, true);
                if (rowCursor.MoveNext())
                {
                    // The "Id" field value is converted to int and later used for the lookup in
                    // the Extran system.
                    id = Convert.ToInt32(rowCursor.Current["Id"]);
                }
            });

            if (id == -1)
            {
                throw new Exception($"Für die Oid {oid} konnte keine Id gefunden werden.");
            }

            _entity = _project.ExtranSystem.GetById(id);
            if (_entity == null)
            {
                throw new Exception($"Für die Id {id} konnte kein Objekt gefunden werden.");
            }

            await Execute();
            // Clearing the field keeps a later call from reusing this entity.
            _entity = null;
        }

        public async Task ShowObjektdialogForGeometry(ArcGIS.Core.Geometry.Geometry geometry)
        {
            List<BusinessEntity> selectedEntities = null;

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                var featureLayers = _project.FogProMap.GetCurrentFogProFeatureLayers().Values.ToList();
                var strategy = new ObjectSelectionStrategy(featureLayers, _project.ExtranSystem);
                selectedEntities = strategy.GetBusinessEntities(geometry);
            });

            // For example, 0 hits means nothing happens, 1 hit is used directly, and 3 hits open a
            // choice list that returns the picked entity or null.
            switch (selectedEntities.Count)
            {
                case 0:
                    return;
                case 1:
                    _entity = selectedEntities.First();
                    break;
                default:
                    _entity = GetSingleEntityFromUserChoice(selectedEntities);
                    break;
            }
            // Null here means the user cancelled the choice dialog.
            if (_entity == null)
            {
                return;
            }

            await Execute();
            _entity = null;
        }

        private BusinessEntity GetSingleEntityFromUserChoice(List<BusinessEntity> entities)
        {
            var viewModel = new ObjectListChoiceViewModel(_project.FogProMap, entities);
            // Setting the main window as Owner keeps the dialog in front of the application while
            // it is open.
            var dlg = new ObjectListChoiceView(viewModel)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            dlg.ShowDialog();

            // A DialogResult of null, as when the dialog is closed without a result, counts as
            // false and returns null.
            if (!viewModel.DialogResult.GetValueOrDefault())
            {
                return null;
            }

            return viewModel.SelectedItem;
        }
    }
}
