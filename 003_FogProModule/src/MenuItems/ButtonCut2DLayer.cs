/*
 * Shows the dialog for cutting 2D layers and, when it is confirmed, runs Clip2DLayersTool on the
 * current project with the dialog's choices. The view model supplies one layer each for
 * Abflusshindernis2D, Detailgebiet, Bruchkante, Strassenablauf and Gelaendeaenderung. It also
 * supplies a flag for splitting multipart features and a flag and distance for cutting at a
 * distance from the cut boundaries. Errors are shown and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.Properties;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using Evdania.IO;
using System;

namespace FogProModule.MenuItems
{
    internal class ButtonCut2DLayer : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                Cut2DLayersViewModel viewModel = new Cut2DLayersViewModel();
                new Cut2DLayersView(viewModel).ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                // Each view model property maps to one tool property. The distance switch and its
                // value come from SchneidenMitAbstandZuAusschneidegrenzen and Abstand.
                Clip2DLayersTool tool = new Clip2DLayersTool(ProjectRepository.Instance.CurrentProject)
                {
                    Layer2dAbflusshindernis = viewModel.Abflusshindernis2D,
                    LayerDetailgebiet = viewModel.Detailgebiet,
                    LayerBruchkante = viewModel.Bruchkante,
                    LayerStrassenablauf = viewModel.Strassenablauf,
                    LayerGelaendeaenderung = viewModel.Gelaendeaenderung,
                    MultipartFeaturesTeilen = viewModel.MultipartFeaturesTeilen,
                    SchneidenMitAbstand = viewModel.SchneidenMitAbstandZuAusschneidegrenzen,
                    AbstandZuAusschneidegrenzen = viewModel.Abstand
                };

                await tool.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
