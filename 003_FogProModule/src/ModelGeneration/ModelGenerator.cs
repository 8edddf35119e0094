/*
 * Runs a complete model generation on a queued task while a progress display is shown. The steps
 * are: export the model definition directory, write the control file Modelgenerator_Parameter.xml
 * into the 2D workspace, start the external generator on that control file, and register the
 * running process. Any exception from these steps is shown in a message box and logged, not
 * rethrown, so callers always see the returned task complete normally. A failed validation or
 * export stops the chain before the control file is written and before any process is started.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common;
using FogProModule.Common.ProgressBars;
using FogProModule.Exceptions;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core.Modellgenerierung;
using Evdania.IO;

namespace FogProModule.ModelGeneration
{
    internal class ModelGenerator : IModelgeneratorTaskProvider
    {
        private readonly ExtranSystem _extranSystem;

        private const string MODELGENERATOR_PARAMETER_XML = "Modelgenerator_Parameter.xml";

        public ModelGenerator(ExtranSystem extranSystem)
        {
            _extranSystem = extranSystem;
        }

        /// <summary>
        /// Builds the progress display and awaits the queued work. All failures are handled inside,
        /// so the caller only needs to await.
        /// </summary>
        public async Task GetCreateModelTask(ModellgeneratorparametersatzDO parametersatz)
        {
            try
            {
                // The using declaration disposes the progressor when the method leaves, which
                // happens after the awaited work finishes or fails.
                using var progressor = new RootProgressor(Resources.ModellgeneratorStarten, true);

                await QueuedTaskProxy.Run(() =>
                {
                    // This must succeed first: it throws on invalid data, which skips the control
                    // file and the process start.
                    ExportModelDefinition(parametersatz);

                    // The control file has a fixed name in the 2D workspace and is passed to the
                    // generator as its first argument.
                    var path = Path.Combine(ProjectRepository.Instance.CurrentProject.Workspace2D, MODELGENERATOR_PARAMETER_XML);
                    WriteControlFile(path, parametersatz);

                    //Running Mod Gen
                    StartModelGeneratorProcess(path, parametersatz.NameModellVerzeichnis);
                }, progressor);
            }
            catch (Exception ex)
            {
                // The user sees only the message text, while the logger receives the whole
                // exception.
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }

        private void ExportModelDefinition(ModellgeneratorparametersatzDO parametersatz)
        {
            var modelDefinitionExporter = new ModelDefinitionExporter(_extranSystem, parametersatz);

            modelDefinitionExporter.Export();
        }

        /// <summary>
        /// Writes a RISURSIM root containing modules/RisoModModule, with one child element per
        /// setting taken from the parameter set.
        /// </summary>
        private void WriteControlFile(string filePath, ModellgeneratorparametersatzDO parameters)
        {
            var document = new XmlDocument();
            var firstNode = document.CreateElement("RISURSIM");
            document.AppendChild(firstNode);

            var modulesNode = document.CreateElement("modules");
            firstNode.AppendChild(modulesNode);

            var riseroModModule = document.CreateElement("RisoModModule");
            modulesNode.AppendChild(riseroModModule);

            // The model directory name is used as both the model name and the job name.
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "modelname",                         parameters.NameModellVerzeichnis);
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "jobname",                           parameters.NameModellVerzeichnis);
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "elevation_data_directory",          parameters.HoehendatenVerzeichnis);
            // The project name is the last folder name of the project directory.
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "metadata_project_name",             new DirectoryInfo(ProjectRepository.Instance.CurrentProject.ProjectDirectory).Name);
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "metadata_parameter_set_name",       parameters.Name);
            XmlTools.CreateChildNodeWithValue(document, riseroModModule, "metadata_comment",                  parameters.Kommentar);

            // Resolution is always written as 1, whatever the parameter set contains.
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "resolution",                        1);

            // The superbin spacing setting takes the parameter set's resolution value.
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "superbin_spacing",                  parameters.Aufloesung);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "generalization_distance",           parameters.Generalisierungslaenge);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "generalization_distance_edges",     parameters.GeneralisierungslaengeBk);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "snap_distance_node_to_node",        parameters.FangDistanzKnotenKnoten);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "snap_distance_node_to_edge",        parameters.FangDistanzKnotenKante);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "interpolation_spacing",             parameters.AbstandStuetzpunkte);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "maxtrianglesize",                   parameters.GewuenschteZellgroesse);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "smoothing_length",                  parameters.Glaettungslaenge);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "smoothing_stretch",                 parameters.Glaettungsweite);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "curb_uncertainty",                   parameters.UngenauigkeitBordsteinkanten);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "delete_peaks_value",                parameters.AnomalieToleranzHoehenpunkte);
            XmlTools.AddDoubleChildNodeToNode(document, riseroModModule, "sink_smooth_depth",                 parameters.GlaettungsmassSenken);

            EncodingProvider.SaveToFileWithEnconcoding(document, firstNode, filePath);
        }

        private void StartModelGeneratorProcess(string controlFilePath, string modelOutputName)
        {
            var modGenStarter = new ModGenStarter(controlFilePath, modelOutputName);
            // The process is started first and then handed to the ProcessManager, which keeps
            // track of it.
            modGenStarter.Start();
            ProcessManager.Instance.AddProcess(modGenStarter);
        }
    }
}
