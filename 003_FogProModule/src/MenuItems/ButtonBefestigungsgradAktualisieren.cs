/*
 * Reads the selected GipsEinzugsflaecheDO features from the map, hands their IDs to the
 * Befestigungsgrad dialog and, if it is confirmed, runs BefestigungsgradAktualisierenTool. The
 * object IDs go only to the view model. The tool itself receives just the two option flags from
 * the dialog.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.MenuItems
{
    internal class ButtonBefestigungsgradAktualisieren : Button
    {
        protected override async void OnClick()
        {
            try
            {
                List<long> oids = new();
                // Layer and selection access runs on the ArcGIS Pro main CIM thread via
                // QueuedTask.Run. If the layer is missing, oids stays the empty list created above
                // and the dialog still opens.
                await QueuedTask.Run(() =>
                {
                    FeatureLayer featureLayer = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("GipsEinzugsflaecheDO");
                    if (featureLayer is null)
                    {
                        return;
                    }
                    ArcGIS.Core.Data.Selection selection = featureLayer.GetSelection();
                    oids = selection.GetObjectIDs().ToList();
                });

                BefestigungsgradAktualisierenViewModel viewModel = new BefestigungsgradAktualisierenViewModel(oids);
                new BefestigungsgradAktualisierenView(viewModel).ShowDialog();

                // Both a null and a false result count as cancel.
                if (!viewModel.DialogResult.HasValue || !(bool)viewModel.DialogResult)
                {
                    return;
                }

                BefestigungsgradAktualisierenTool tool = new BefestigungsgradAktualisierenTool()
                { 
                    NurAusgewaehlteEinzugsflaechen = viewModel.NurAusgewaehlteEinzugsflaechen,
                    BestehendeBefestigungsgradeUeberschreiben = viewModel.BestehendeBefestigungsgradeUeberschreiben
                };
                await tool.ExecuteAsync();

            }
            catch (InvalidOperationException noData)
            {
                // An InvalidOperationException only shows its message. Every other exception is
                // also written to the console before being shown.
                MessageBox.Show(noData.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message);
            }
        }
    }
}
