/*
 * Asks the user to confirm the 2D Bodenklassen generation and, on OK, runs
 * OperationAssistant2DBodenklassen on the current project. The confirmation is an OkCancelHelpView
 * with a help command and the Erstellen label on its confirm button. Only the operation run sits
 * inside the try block, so its errors are shown in a message box and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common.UI;
using FogProModule.Common.UI.ViewModels;
using FogProModule.Common.UI.Views;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using FogProModule.Properties;
using System;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using Evdania.HE_Editor.Core;
using Evdania.IO;
using ArcGIS.Desktop.Framework;
using Evdania.Gis.Interfaces;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Geometry;
using System.Windows.Media.Animation;
using NetTopologySuite.Index.HPRtree;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace FogProModule.MenuItems
{
    internal class ButtonAssistant2DBodenklassen : Button
    {
        protected override async void OnClick()
        {
            OkCancelHelpViewModel viewModel = 
                new OkCancelHelpViewModel(Resources.Assistent2DBodenklassen, 
                    Resources.Erzeugung2DBodenklassenNachGalmevik)
                {
                    HelpCommand = new HelpCommand(FogProHelpIds.Assistent2DBodenklassen)
                };

            new OkCancelHelpView(viewModel, Resources.Erstellen).ShowDialog();

            // A null or false result, from Cancel or from closing the window, ends the click
            // before the operation is created.
            if (viewModel.DialogResult != true)
            {
                return;
            }

            try
            {
                FogProModule.Project.ExtranOperations.OperationAssistant2DBodenklassen operation =
                    new FogProModule.Project.ExtranOperations.OperationAssistant2DBodenklassen(ProjectRepository.Instance
                        .CurrentProject);
                // Awaited so that failures of the operation reach the catch below.
                await operation.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
