/*
 * Builds one rain series file (.2dr) per enabled OAK scenario for a selected 2D model. It reads
 * the model's "Topo" feature class and the OAK rasters, computes rain series both for model cells
 * and for buildings, and writes both with RainSeries2DWriter into the project's 2D workspace.
 * Before writing, it collects the target files that already exist and asks once whether to replace
 * them. The work runs through QueuedTaskProxy, with one progress child per scenario.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FogProModule.GALMEVIKTools;
using FogProModule.Project;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.UI;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using FogProModule.GALMEVIKTools.UI.Views;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.GALMEVIKTools
{
    class GalmevikGenerateOakRainseriesTool
    {
        private readonly FogProProject _project;
        private string _modelDirectory;
        private string _oakRasterDirectory;
        /// <summary>
        /// Filled only from enabled scenarios; a scenario type listed twice keeps the last rain
        /// series name, so the keys are the exact set of files to create.
        /// </summary>
        private Dictionary<EOakScenario, string> _rainSeriesNameByScenario;

        public GalmevikGenerateOakRainseriesTool(FogProProject project)
        {
            _project = project;
        }

        public async Task ExecuteAsync()
        {
            GenerateRainseriesViewModel viewModel = new GenerateRainseriesViewModel
            {
                HelpCommand = new HelpCommand(FogProHelpIds.GalmevikRegenreiheErstellen)
            };
            await viewModel.InitItemListAsync();
            
            GenerateRainSeriesView dialog = new GenerateRainSeriesView(viewModel);
            dialog.ShowDialog();
            // This call is made even if the dialog was cancelled; the overload checks DialogResult
            // itself.
            await ExecuteAsync(viewModel);
        }

        /// <summary>
        /// Runs the tool with what the closed dialog left in its view model.
        /// </summary>
        internal async Task ExecuteAsync(GenerateRainseriesViewModel viewModel)
        {
            if (viewModel.DialogResult != true)
            {
                return;
            }
            _modelDirectory = viewModel.SelectedItem.FullPath;
            _oakRasterDirectory = viewModel.OakRasterDirectory;
            _rainSeriesNameByScenario = new Dictionary<EOakScenario, string>();
            foreach (OakScenario oakScenario in viewModel.Scenarios.Where(s => s.IsEnabled))
            {
                _rainSeriesNameByScenario[oakScenario.ScenarioType] = oakScenario.RainseriesName;
            }

            // One question covers every file that would be overwritten; answering no cancels the
            // whole run, including scenarios whose files are new.
            List<string> existingRainSeries = GetExistingRainSeries();
            if (existingRainSeries.Any())
            {
                string existingRainSeriesText = ListeToMessageString(existingRainSeries);
                string message = "Die Regenreihen " + existingRainSeriesText + " bestehen bereits. Wollen Sie diese ersetzen ?";                
                bool shouldOverwrite = ShowQuestionMessage(message);
                if (!shouldOverwrite)
                {
                    
                    return;
                }
            }
            await ExecuteInner();
        }

        private bool ShowQuestionMessage(string message)
        {
            // Yes is the default button, so pressing Enter confirms the overwrite.
            return MessageBox.Show(message, FogProModule.Properties.Resources.Frage,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Appends ", " after each item and then removes the last two characters, so ["a", "b"]
        /// becomes "a, b". The list must be non-empty, because Remove would fail on an empty
        /// builder; the only caller checks Any first.
        /// </summary>
        private string ListeToMessageString(List<string> items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in items)
            {
                sb.Append(item);
                sb.Append(", ");
            }

            sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }

        /// <summary>
        /// Gibt eine Liste von Regenreihen, die schon erstellt wurden.
        /// </summary>
        private List<string> GetExistingRainSeries()
        {
            List<string> existingRainSeries = new List<string>();
            
            foreach (EOakScenario scenario in _rainSeriesNameByScenario.Keys)
            {
                string predictedResultPath = GetResultPath(scenario);
                if (File.Exists(predictedResultPath))
                {
                    // The full target path is added, not the series name, so the question shows
                    // complete paths.
                    existingRainSeries.Add(predictedResultPath);
                }
            }

            return existingRainSeries;
        }

        private async Task ExecuteInner()
        {
            using RootProgressor mainProgressor = new RootProgressor("Regenreihen erstellen", false);
            mainProgressor.PrepareSimpleTaskSharing(_rainSeriesNameByScenario.Count);
            await QueuedTaskProxy.Run(() =>
            {
                foreach (EOakScenario scenario in _rainSeriesNameByScenario.Keys)
                {
                    // This runs synchronously inside the queued task, and each scenario takes one
                    // of the shares prepared above.
                    CreateRainSeriesForScenario(scenario, mainProgressor.GetNextChild());
                }
            }, mainProgressor);
        }

        private void CreateRainSeriesForScenario(EOakScenario scenario, IFogProProgressor progressor)
        {
            string resultPath = GetResultPath(scenario);
            // Read or created before any file is written, so every rain series built from the same
            // model directory carries the same identifier.
            string modelGuid = GetOrSetModelGuid(_modelDirectory);

            using IGeodatabase gdb = new GeodatabaseProxy(
                new FileGeodatabaseConnectionPath(
                    new Uri(Path.Combine(_modelDirectory, "Model2D.gdb"))));
            using IFeatureClass modelGeometry = (IFeatureClass)gdb.OpenDataset("Topo");

            // Two shares: one for the cell rain series from the rasters, and one for the building
            // rain series.
            progressor.PrepareSimpleTaskSharing(2);
            QuickRainSeriesCalculator calc = new QuickRainSeriesCalculator(_oakRasterDirectory, modelGeometry);
            Dictionary<int, double[]> rainSeries = calc.GetRainSeriesFromRasters(scenario, progressor.GetNextChild());

            QuickBuildingRainSeriesCalculator calcBuildings = new QuickBuildingRainSeriesCalculator(_project, _oakRasterDirectory);
            IDictionary<string, double[]> buildingsRainSeries = calcBuildings.GetBuildingRainSeriesFromRasters(scenario, progressor.GetNextChild());

            RainSeries2DWriter writer = new RainSeries2DWriter();
            using FileStream outFile = File.Create(resultPath);
            writer.WriteToStream(rainSeries, buildingsRainSeries, modelGuid, outFile);
            
        }

        private string GetResultPath(EOakScenario scenario)
        {
            string rainSeriesName = _rainSeriesNameByScenario[scenario];

            // For example, the name "Serie1" maps to "Serie1.2dr" in the project's Workspace2D
            // directory.
            return Path.Combine(_project.Workspace2D, rainSeriesName + ".2dr");
        }

        /// <summary>
        /// The first call for a model directory writes a new GUID to guid.txt, and later calls
        /// return the file's text unchanged.
        /// </summary>
        private string GetOrSetModelGuid(string modelDirectoryPath)
        {
            const string guidFileName = "guid.txt";
            string guidFilePath = Path.Combine(modelDirectoryPath, guidFileName);
            if (File.Exists(guidFilePath))
            {
                return File.ReadAllText(guidFilePath);
            }

            string newGuid = Guid.NewGuid().ToString();
            File.WriteAllText(guidFilePath, newGuid);

            return newGuid;
        }
    }
}
