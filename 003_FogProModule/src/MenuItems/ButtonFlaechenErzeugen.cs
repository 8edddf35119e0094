/*
 * Creates areas for the selected GipsEinzugsflaecheDO features. It requires at least one selected
 * feature, asks for options in a dialog and passes the selected object IDs straight to
 * FlaechenErzeugenTool.ExecuteAsync. The dialog supplies the global Befestigungsgrad switch and
 * value, the Abflussparameter for bef and unbef, a Regenschreiber, and whether existing
 * Einzelflaechen are removed. All messages here go through the Windows Forms MessageBox.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.UI;
using FogProModule.Tools;
using FogProModule.Tools.UI.Views;
using Evdania.Extran.Data.DataObjects;
using System.Linq;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Properties;
using FogProModule.Project;
using FogProModule.Tools.UI.ViewModels;
using Evdania.IO;
using Application = System.Windows.Application;


namespace FogProModule.MenuItems
{
    internal class ButtonFlaechenErzeugen : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                // The layer is looked up by class name. If the map has no such layer, the click
                // ends silently.
                FeatureLayer layerEinzugsflaechen = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("GipsEinzugsflaecheDO");

                if (layerEinzugsflaechen == null)
                {
                    return;
                }

                // Reading the selection needs QueuedTask.Run. The IDs are captured once here, and
                // this same list is handed to the tool later.
                IReadOnlyList<long> oids = await QueuedTask.Run(() => layerEinzugsflaechen.GetSelection().GetObjectIDs());

                // An empty selection is reported to the user instead of opening the dialog.
                if (!oids.Any())
                {
                    System.Windows.Forms.MessageBox.Show(
                        Resources.FlaechenErzeugenAuswahlMindestensEineEinzugsflaeche);
                    return;
                }

                FlaechenErzeugenViewModel viewModel = new FlaechenErzeugenViewModel();
                new FlaechenErzeugenView(viewModel).ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                FlaechenErzeugenTool tool = new FlaechenErzeugenTool()
                {
                    UseBefestigungsgradGlobal = viewModel.UseBefestigungsgradGlobal,
                    BefestigungsgradGlobal = viewModel.BefestigungsgradGlobal,
                    AbflussparameterBef = viewModel.AusgewaehlterAbflussparameterBef,
                    AbflussparameterUnbef = viewModel.AusgewaehlterAbflussparameterUnbef,
                    Regenschreiber = viewModel.AusgewaehlterRegenschreiber,
                    VorhandeneEinzelflaechenEntfernen = viewModel.VorhandeneEinzelflaechenEntfernen
                };
                await tool.ExecuteAsync(oids);
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException only shows its message. The next handler also
                // writes any other exception to the console.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
