/*
 * Opens the fill dialog for either Modellgrenze or Einzugsflaeche, depending on _areaTypeToFill,
 * and runs FillTool with the parameters the dialog builds. Before showing the dialog, it checks
 * whether Modellgrenze2DDO or GipsEinzugsflaecheDO features are selected and passes both flags to
 * the view model. ButtonFillEinzugsflaechenWithAreas reuses this click by changing the field
 * first.
 */
using System;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.UI;
using FogProModule.Tools;
using FogProModule.Tools.UI.Views;
using Evdania.Extran.Data.DataObjects;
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
    internal class ButtonFillBoundariesWithAreas : Button
    {
        /// <summary>
        /// The field is protected so a subclass can set it before calling OnClick. The default
        /// Modellgrenze applies to this button itself.
        /// </summary>
        protected EAreaTypeToFill _areaTypeToFill = EAreaTypeToFill.Modellgrenze;

        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                bool selectedBoundaries = ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType(typeof(Modellgrenze2DDO).Name);
                bool selectedAreas = ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType(typeof(GipsEinzugsflaecheDO).Name);

                FillBoundariesWithAreasViewModel viewModel = new(_areaTypeToFill, selectedBoundaries, selectedAreas);
                new FillBoundariesWithAreasView(viewModel) { Owner = Application.Current.MainWindow }.ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                // The dialog turns its settings into one parameter object, which is all FillTool
                // receives besides the project.
                FillBoundariesParameters parameters = viewModel.GetParameters();

                FillTool tool = new FillTool(ProjectRepository.Instance.CurrentProject, parameters);

                await tool.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
