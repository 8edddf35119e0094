/*
 * Finds the control sections whose features intersect a given geometry, maps their "Id" values to
 * objects of the ExtranSystem and shows the results dialog of one of them. The search runs on the
 * QueuedTask thread, and the choice and results dialogs are then shown modally over the main
 * window. With one hit the choice dialog is skipped; with no hit or a cancelled choice nothing is
 * shown.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Visualization2D.UI.ViewModels;
using FogProModule.Visualization2D.UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Shows the 2D results of the control section that the drawn area hits. Several hits are
    /// narrowed down by the user.
    /// </summary>
    internal class ControlSectionResultVisualizer
    {
        private readonly FogProProject _project;

        public ControlSectionResultVisualizer(FogProProject project)
        {
            _project = project;
        }

        public async Task ShowControlSectionResults(Geometry geometry)
        {
            // The layer is looked up by the class name of KontrollquerschnittDO; without it the
            // user gets a message and nothing is searched.
            var layer = _project.FogProMap.GetFeatureLayerByClassName(nameof(KontrollquerschnittDO));
            if (layer == null)
            {
                MessageBox.Show(Resources.LayerKontrollquerschnittNichtGefunden);
                return;
            }

            // A set, so several features with the same "Id" count as one hit.
            var ids = new HashSet<int>();
            await QueuedTask.Run(() =>
            {
                var filter = new SpatialQueryFilter
                {
                    FilterGeometry = geometry,
                    SpatialRelationship = SpatialRelationship.Intersects
                };
                using var cursor = layer.Search(filter);
                while (cursor.MoveNext())
                {
                    using var row = cursor.Current;
                    // The "Id" field holds the model id that is used to look up the object below.
                    ids.Add(Convert.ToInt32(row["Id"]));
                }
            });

            // Ids without a matching object are dropped, so an empty list ends the method without
            // any message.
            var controlSections = ids
                .Select(id => _project.ExtranSystem.GetById<KontrollquerschnittDO>(id))
                .Where(controlSection => controlSection != null)
                .ToList();
            if (controlSections.Count == 0)
                return;

            // One hit is shown directly; several go to the choice dialog, which gives null when
            // cancelled.
            var controlSection = controlSections.Count == 1 ? controlSections[0] : ChooseControlSection(controlSections);
            if (controlSection == null)
                return;

            await ShowResults(controlSection);
        }

        /// <summary>
        /// The results window of one control section; apart from the search above, so that the
        /// search needs none of the window's types.
        /// </summary>
        private static async Task ShowResults(KontrollquerschnittDO controlSection)
        {
            var viewModel = new ControlSectionResultsViewModel(controlSection.Name);
            // The item list is loaded before the window opens.
            await viewModel.InitItemListAsync();
            var view = new ControlSectionResultsView(viewModel)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };
            view.ShowDialog();
        }

        /// <summary>
        /// Null when the choice is cancelled.
        /// </summary>
        private KontrollquerschnittDO ChooseControlSection(List<KontrollquerschnittDO> controlSections)
        {
            // The sections are passed as BusinessEntity, so the chosen item is cast back, and
            // anything that is not a KontrollquerschnittDO becomes null.
            var viewModel = new ObjectListChoiceViewModel(_project.FogProMap, controlSections.Cast<BusinessEntity>().ToList());
            var view = new ObjectListChoiceView(viewModel)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };
            view.ShowDialog();

            // Only a confirmed dialog yields a section.
            return viewModel.DialogResult == true ? viewModel.SelectedItem as KontrollquerschnittDO : null;
        }
    }
}
