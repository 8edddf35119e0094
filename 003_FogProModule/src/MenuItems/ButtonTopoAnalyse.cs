/*
 * Runs a topographic analysis. A dialog built from the current project collects the terrain
 * raster, the results to produce (sinks, flow paths, catchments, accumulation raster), sink
 * thresholds and a polygon layer. These are copied into a parameter object that the analyzer
 * executes against the current project.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.TopographischeAnalyse.UI.ViewModels;
using FogProModule.TopographischeAnalyse.UI.Views;
using FogProModule.TopographischeAnalyse;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Button zur Durchführung einer topographischen Analyse
  /// </summary>
  internal class ButtonTopoAnalyse : Button
  {
    #region Overrides

    /// <summary>
    /// Any exception, whether from the dialog or from the analysis, ends in a message box and a log
    /// entry.
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        if (ProjectRepository.Instance.ActionAllowed() == false)
          return;

        TopoAnalysisViewModel viewModel = new TopoAnalysisViewModel(ProjectRepository.Instance.CurrentProject);
        TopoAnalyseView view = new TopoAnalyseView(viewModel);
        view.ShowDialog();

        if (viewModel.DialogResult != true)
          return;

        // RasterDirectoryPath becomes null when no terrain raster is selected, because of the
        // null-conditional access to AbsPath. SpatialReference is taken from the current project
        // rather than from the dialog.
        TopoAnalysisParameter parameter = new TopoAnalysisParameter
        {
          RasterDirectoryPath = viewModel.SelectedGelaendemodellRaster?.AbsPath,
          DoCreateSinks = viewModel.SenkenBestimmen,
          DoCreateFlowPaths = viewModel.FliesswegeBestimmen,
          DoCreateCatchments = viewModel.EinzugsgebieteBestimmen,
          DoConsiderBuildings = viewModel.AbflusshindernisseBeruecksichtigen,
          MinSinkArea = viewModel.MindestFlaecheSenken,
          MinSinkVolume = viewModel.MindestVolumenSenken,
          MinSinkDepth = viewModel.MindestTiefeSenken,
          DoOutputAccumulationRaster = viewModel.AusgabeAbflussakkumulationsraster,
          MinimumFlowPathCatchment = viewModel.MindestgroesseFliesswegEinzugsgebiet,
          SpatialReference = ProjectRepository.Instance.CurrentProject.SpatialReference,
          LayerCatchmentAnalysisArea = viewModel.SelectedPolygonLayer
        };

        TopoAnalyzer topoAnalyzer = new(parameter, ProjectRepository.Instance.CurrentProject);
        await topoAnalyzer.ExecuteAsync();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        Log.Message(ex);
      }
    }

    #endregion Overrides
  }
}
