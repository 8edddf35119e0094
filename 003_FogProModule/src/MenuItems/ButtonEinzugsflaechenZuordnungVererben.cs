/*
 * Reads the IDs of the selected GipsEinzugsflaecheDO features and hands them to the
 * EinzugsflaechenZuordnungVererben dialog. If the dialog is confirmed, the matching tool runs with
 * the dialog's two flags. The IDs go only to the view model, while the tool gets
 * NurAusgewaehlteEinzugsflaechen and the overwrite flag. An InvalidOperationException is only
 * shown, while other exceptions are also written to the console.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
    internal class ButtonEinzugsflaechenZuordnungVererben : Button
    {
        protected override async void OnClick()
        {
            try
            {
                List<long> oids = new();
                // The layer lookup and selection read run inside QueuedTask.Run, as ArcGIS Pro
                // requires. With no such layer, oids stays empty and the dialog still opens.
                await QueuedTask.Run(() =>
                {
                    FeatureLayer featureLayer = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("GipsEinzugsflaecheDO");
                    if (featureLayer is null)
                    {
                        return;
                    }
                    Selection selection = featureLayer.GetSelection();
                    oids = selection.GetObjectIDs().ToList();
                });

                EinzugsflaechenZuordnungVererbenViewModel viewModel = new EinzugsflaechenZuordnungVererbenViewModel(oids);
                new EinzugsflaechenZuordnungVererbenView(viewModel).ShowDialog();

                // The click proceeds only on an explicit true result.
                if (!viewModel.DialogResult.HasValue || !(bool)viewModel.DialogResult)
                {
                    return;
                }

                EinzugsflaechenZuordnungVererbenTool tool = new EinzugsflaechenZuordnungVererbenTool()
                {
                    NurAusgewaehlteEinzugsflaechen = viewModel.NurAusgewaehlteEinzugsflaechen,
                    BestehendeZuordnungenUeberschreiben = viewModel.BestehendeZuordnungueberschreiben
                };
                await tool.ExecuteAsync();
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message);
            }

        }
    }
}
