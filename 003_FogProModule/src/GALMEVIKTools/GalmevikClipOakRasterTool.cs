/*
 * Clips every time-step OAK raster of the chosen scenarios, plus each scenario's hourly sum raster
 * when one exists, to a polygon feature class and writes the results into a fresh output
 * directory. A dialog fills a view model. ExecuteAsync(viewModel) validates it, copies its values
 * into fields and prepares the output directory. The clipping then runs through QueuedTaskProxy
 * with a root progressor: each scenario gets one child progressor, and each raster in it gets a
 * grandchild. If clipping fails, the output directory is deleted and the exception is passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Exceptions;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using FogProModule.GALMEVIKTools.UI.Views;
using FogProModule.Project;
using FogProModule.Proxies;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.GALMEVIKTools
{
    class GalmevikClipOakRasterTool
    {
        private readonly FogProProject _project;
        private string _oakInputDirectory;
        private string _oakOutputDirectory;
        /// <summary>
        /// Holds only the scenarios enabled in the dialog, in the dialog's order; their count sets
        /// how many progress children ExecuteInnerAsync prepares.
        /// </summary>
        private List<EOakScenario> _scenarios;
        private string _scratchWorkspacePath;
        private Geodatabase _scratchWorkspace;
        /// <summary>
        /// Stays null unless the user chose to clip to another layer; in that case
        /// ExecuteInnerAsync uses the project's model boundary feature class instead.
        /// </summary>
        private FeatureLayer _customClipFeatureLayer;
        public GalmevikClipOakRasterTool(FogProProject project)
        {
            _project = project;
        }

        public async Task ExecuteAsync()
        {
            ClipOakRasterViewModel viewModel = new ClipOakRasterViewModel(_project);
            await viewModel.UpdatePolygonLayersAsync();
            ClipOakRasterView dialog = new ClipOakRasterView(viewModel);
            dialog.ShowDialog();
            // This call is made even when the dialog was cancelled; the overload returns at once
            // unless DialogResult is true.
            await ExecuteAsync(viewModel);
        }

        /// <summary>
        /// Runs the tool with what the closed dialog left in its view model.
        /// </summary>
        internal async Task ExecuteAsync(ClipOakRasterViewModel viewModel)
        {
            if (viewModel.DialogResult != true)
            {
                return;
            }

            // Validate gathers every problem into one multi-line message, so the user sees all
            // errors at once rather than one per run.
            string validationError = Validate(viewModel);
            if (validationError != null)
            {
                throw new ValidationException(validationError);
            }
            
            _oakInputDirectory = viewModel.OakRasterInputDirectory;
            _scenarios = viewModel.Scenarios.Where(s => s.IsEnabled).Select(s => s.ScenarioType).ToList();

            if (viewModel.ClipToOtherLayer)
            {
                _customClipFeatureLayer = viewModel.SelectedPolygonLayer;
            }

            _oakOutputDirectory = Path.Combine(viewModel.OutputParentDirectory,
                viewModel.OutputDirectoryName);
            // An existing directory is removed completely after confirmation; declining, or a
            // failed delete, ends the tool before anything is created.
            if (Directory.Exists(_oakOutputDirectory))
            {
                
                MessageBoxResult overwriteResult =  MessageBox.Show("Das Zielverzeichnis besteht bereits, soll es überschrieben werden?", "Frage", MessageBoxButton.YesNo);
                if (overwriteResult == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.Delete(_oakOutputDirectory, true);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Das Zielverzeichnis konnte nicht gelöscht werden: " + e.Message);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // The directory is created only after validation and the overwrite question, so the
            // cleanup in the catch below only deletes a directory this run created.
            Directory.CreateDirectory(_oakOutputDirectory);
            try
            {
                await ExecuteInWorkerThreadAsync();
            }
            catch
            {
                // Partial output from a failed clip is removed, and the original exception is
                // rethrown so the caller still sees it.
                Directory.Delete(_oakOutputDirectory, true);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the view model is usable, otherwise one line per problem; the checks
        /// are independent, so several lines can be returned.
        /// </summary>
        private string Validate(ClipOakRasterViewModel viewModel)
        {
            StringBuilder sb = new StringBuilder();
            HashSet<char> invalidChars = Path.GetInvalidFileNameChars().ToHashSet();
            
            if (string.IsNullOrEmpty(viewModel.OutputParentDirectory))
            {
                sb.AppendLine("Es ist kein Speicherort angegeben.");
            }
            else if (!Directory.Exists(viewModel.OutputParentDirectory))
            {
                sb.AppendLine("Das unter Speicherort angegebene Verzeichnis existiert nicht.");
            }
            
            if (string.IsNullOrEmpty(viewModel.OutputDirectoryName))
            {
                sb.AppendLine("Es ist kein Ausgaberzeichnis angegeben.");
            }
            else if (viewModel.OutputDirectoryName.Any(c  => invalidChars.Contains(c)))
            {
                sb.AppendLine("Der Name des Ausgabeverzeichnisses enthält ungültige Zeichen.");
            }

            if (!viewModel.Scenarios.Any(s => s.IsEnabled))
            {
                sb.AppendLine("Es wurden keine Szenarien ausgewählt.");
            }

            if (viewModel.ClipToOtherLayer && viewModel.SelectedPolygonLayer == null)
            {
                sb.AppendLine("Es wurde kein Layer zum Zuschneiden gewählt");
            }

            if (sb.Length > 0)
            {
                return sb.ToString();
            }

            return null;
        }
        private async Task ExecuteInWorkerThreadAsync()
        {
            using RootProgressor mainProgressor = new RootProgressor("OAK Raster zuschneiden", false);
            // The scratch geodatabase is opened before the clipping starts, in its own queued
            // task.
            await InitScratchWorkspace();

            // The outer await produces the task created by the async lambda, and the inner await
            // waits for it, so all clipping finishes and its exceptions reach ExecuteAsync.
            await await QueuedTaskProxy.Run(async () =>
            {
                await ExecuteInnerAsync(mainProgressor);
            }, mainProgressor);
        }

        private async Task ExecuteInnerAsync(IFogProProgressor p)
        {
            // One share per scenario; the loop below must call GetNextChild exactly once for each
            // prepared share.
            p.PrepareSimpleTaskSharing(_scenarios.Count);
            FeatureClass clipFeatureClass;
            if (_customClipFeatureLayer == null)
            {
                Geodatabase projectSourceDataGeodatabase = _project.EsriGeodatabase;
                const string clipFeatureClassName = "Modellgrenze2DDO";
                // The range removes the last two characters, so the dataset opened is
                // "Modellgrenze2D".
                clipFeatureClass = projectSourceDataGeodatabase.OpenDataset<FeatureClass>(clipFeatureClassName[..^2]);
            }
            else
            {
                clipFeatureClass = FeatureLayerExtensions.GetOriginFeatureClass(_customClipFeatureLayer);
            }

            // Both branches yield a feature class that this method owns, so it is disposed once
            // every scenario has been clipped.
            using (clipFeatureClass)
            {
                foreach (EOakScenario scenario in _scenarios)
                {
                    await ExecuteForScenario(scenario, clipFeatureClass, p.GetNextChild());
                }
            }
        }

        private async Task ExecuteForScenario(EOakScenario scenario, FeatureClass clipFeatureClass, IFogProProgressor p)
        {
            // GetFilesForScenario throws FileNotFoundException at the first missing time-step
            // file, which stops the run before that scenario is clipped.
            OakRasterDirectory inputDirectory = new OakRasterDirectory(_oakInputDirectory);
            List<string> rasterFiles = inputDirectory.GetFilesForScenario(scenario);
            
            int nSteps = rasterFiles.Count;
            bool hasSumRaster = inputDirectory.TryGetSumFileForScenario(scenario, out string sumRasterFile);
            if (hasSumRaster)
            {
                // The sum raster is optional; for example, three time-step files plus a sum file
                // give four progress steps.
                ++nSteps;
            }

            p.PrepareSimpleTaskSharing(nSteps);
            
            // clip raster files
            foreach (string rasterFile in rasterFiles)
            {
                await ClipSingleRaster(rasterFile, clipFeatureClass, p.GetNextChild());
            }
            
            // clip sum raster
            if (hasSumRaster)
            {
                await ClipSingleRaster(sumRasterFile, clipFeatureClass, p.GetNextChild());
            }

            
        }

        private async Task ClipSingleRaster(string inputRasterFileName, FeatureClass clipFeatureClass, IFogProProgressor p)
        {
            string inputPath = Path.Combine(_oakInputDirectory, inputRasterFileName);
            // The output keeps the input's file name, so the output directory mirrors the input
            // directory's naming.
            string outputPath = Path.Combine(_oakOutputDirectory, inputRasterFileName);
            // The input's no-data value is passed to the clip, so the cells outside the polygon
            // get the same no-data marker as the source.
            object noDataValue = GetNoDataValue(inputRasterFileName);
            await ManagementRaster.ClipAsync(inputPath, clipFeatureClass, outputPath, noDataValue, p);
        }

        private async Task InitScratchWorkspace()
        {
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();

            await QueuedTask.Run(() =>
            {
                _scratchWorkspace = new Geodatabase(
                    new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
            });
        }

        /// <summary>
        /// Opens the TIFF, builds a full raster and reads its no-data value; both objects are
        /// disposed when the method returns.
        /// </summary>
        private object GetNoDataValue(string fileName)
        {
            using var rasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(_oakInputDirectory, fileName);
            using var raster = rasterDataset.CreateFullRaster();
            return raster.GetNoDataValue();
        }
    }
}
