/*
 * Lets the user pick, with a geometry drawn on the map, an object of a required type and hands it
 * to an assignment callback. The constructor derives the names of all types assignable to that
 * type. Execute searches only the FogPro layers keyed by one of those names, resolves the hits to
 * a single entity and runs the callback between the project's BeforeExtranOperation and
 * AfterExtranOperation.
 */
using System.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.ProgressBars;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Application = System.Windows.Application;

namespace FogProModule.Project.ObjectDialog
{
    /// <summary>
    ///  Sucht alle Objekte des zuzuordnenden Typs unter der übergebenen Geometrie und führt die Zuordnung mit dem gewählten Objekt aus.
    /// </summary>
    class OperationAssignFromObjectDialog
    {
        private readonly FogProProject _project;
        private readonly Type _typeToAssign;
        private readonly Geometry _geometry;
        private readonly Action<BusinessEntity> _assignmentAction;
        /// <summary>
        /// Class names rather than types, because the layer dictionary is filtered by its string
        /// keys.
        /// </summary>
        private readonly HashSet<string> _assignableTypes;

        public OperationAssignFromObjectDialog(FogProProject project, Type typeToAssign, Geometry geometry, Action<BusinessEntity> assignmentAction)
        {
            _project = project;
            _typeToAssign = typeToAssign;
            _geometry = geometry;
            _assignmentAction = assignmentAction;
            _assignableTypes = GetAssignableTypes(_typeToAssign);
        }

        /// <summary>
        /// Führt die Operation aus.
        /// </summary>
        public async Task Execute()
        {   
            List<BusinessEntity> selectedEntities = null;
            // Layer and table access runs on ArcGIS Pro's QueuedTask; the choice dialog and the
            // callback follow only after the await.
            await QueuedTask.Run(() =>
            {
                ObjectSelectionStrategy selectionStrategy = new ObjectSelectionStrategy(
                    _project.FogProMap.GetCurrentFogProFeatureLayers().Where(kvp => _assignableTypes.Contains(kvp.Key)).Select(kvp => kvp.Value).ToList(), 
                    _project.ExtranSystem);
                selectedEntities = selectionStrategy.GetBusinessEntities(_geometry);
            });

            // Holen, was passt
            BusinessEntity entity = null;
            // No hit ends without an undo point; one hit is taken directly; several open a modal
            // choice list.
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

            // Null comes from a cancelled choice list or one without a selected item; nothing is
            // recorded then.
            if (entity == null)
            {
                return;
            }

            // Rückgängigpunkt aufnehmen und das in signalisieren
            await _project.BeforeExtranOperation();

            // die eigentliche Operation
            _assignmentAction.Invoke(entity);


            // Zeichnen aktualisieren und "Extran-Projekt gespeichert" melden
            await _project.AfterExtranOperation($"{Properties.Resources.Zuordnung} {entity.Objektart} {entity.Name}", new DummyProgressor());
        }

        private BusinessEntity GetSingleEntityFromUserChoice(List<BusinessEntity> entities)
        {
            ObjectListChoiceViewModel model = new ObjectListChoiceViewModel(_project.FogProMap, entities);
            ObjectListChoiceView form = new ObjectListChoiceView(model)
            {
                Owner = Application.Current.MainWindow
            };
            form.ShowDialog();

            // Anything but an explicit true, including a window closed without confirming, counts
            // as cancel.
            if (model.DialogResult != true)
            {
                return null;
            }

            return model.SelectedItem;
        }

        /// <summary>
        /// Scans every type in the assembly holding SchachtDO, keeps those assignable to baseType,
        /// including baseType itself if it is there, and returns their short names.
        /// </summary>
        private HashSet<string> GetAssignableTypes(Type baseType)
        {
            return typeof(SchachtDO).Assembly.GetTypes().Where(type => baseType.IsAssignableFrom(type)).Select(t => t.Name).ToHashSet();
        }   
    }
}
