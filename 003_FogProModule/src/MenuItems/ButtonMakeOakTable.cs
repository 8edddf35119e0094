/*
 * Opens the dialog for building a Galmevik rain-series table and, once it is confirmed, passes the
 * whole view model to GalmevikRainSeriesTableCreator, which runs on the current project. Errors
 * are shown, and the log gets the class name with .OnClick before the exception itself.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common.UI;
using FogProModule.GALMEVIKTools;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using FogProModule.GALMEVIKTools.UI.Views;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonMakeOakTable : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                MakeOakTableViewModel viewModel = new MakeOakTableViewModel()
                {
                    HelpCommand = new HelpCommand(FogProHelpIds.GalmevikTabelleErstellen)
                };
                // The item list is filled before ShowDialog, so the modal dialog has its entries
                // when it opens.
                viewModel.InitItemList();
                new MakeOakTableView(viewModel).ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                // The creator reads its settings from the view model itself rather than from
                // copied properties.
                GalmevikRainSeriesTableCreator tool = new GalmevikRainSeriesTableCreator(ProjectRepository.Instance.CurrentProject, viewModel);

                await tool.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(GetType().Name + ".OnClick");
                Logger.Log.Message(ex);
            }
        }
    }
}
