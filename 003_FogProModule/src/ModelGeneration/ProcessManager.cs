/*
 * Tracks running external processes and reacts when they end. Callers register an IProcessStarter
 * with the single shared instance, which subscribes to its Finished and Exited events. When a
 * ModGenStarter succeeds, the user is asked whether to load the generated model; a failure shows
 * an error dialog naming the process. On exit, the process is removed and its handlers are
 * detached. Finished has to arrive before Exited, because once the entry is removed the finished
 * handlers find nothing and do nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Visualization2D;
using Fog.Project.HE7Flooding2D;
using System; 
using System.IO; 
using System.Windows;
using Evdania.IO.Logger; 
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
 

namespace FogProModule.ModelGeneration
{
    class ProcessManager
    {
        private ProcessManager()
        {

        }
        public static ProcessManager Instance { get; } = new ProcessManager();

        /// <summary>
        /// Registered processes keyed by Id. Each entry lives from AddProcess until that process
        /// raises Exited.
        /// </summary>
        private Dictionary<int, IProcessStarter> m_processStarters = new Dictionary<int, IProcessStarter>();
        /// <summary>
        /// Dictionary.Add throws for an Id that is already registered, and in that case no handlers
        /// are attached.
        /// </summary>
        public void AddProcess(IProcessStarter process)
        {
            m_processStarters.Add(process.Id, process);
             
            process.Exited += ProcessExited;
            process.Finished += ProcessFinished;
        }

        /// <summary>
        /// Being an async void event handler, this method cannot pass exceptions back to the
        /// raiser, so it logs them and shows them here. The Id is read through a cast, so args must
        /// be a ProcessEventArgs.
        /// </summary>
        private async void ProcessFinished(MessageEventArgs args)
        {
            try
            {
                if(args.Type == MessageEventArgs.MessageType.Success)
                {
                    await TreatFinishedProcess(((ProcessEventArgs)args).Id); 
                    return;
                }
                TreatFailedProcess(((ProcessEventArgs)args).Id, args.Message);
            }
            catch(Exception e)
            {
                Log.Message(e); 
                MessageBox.Show(e.Message); 
            } 
        }


        private void TreatFailedProcess(int id, string argsMessage)
        {
            if (!m_processStarters.ContainsKey(id))
                return; 
            var processName = m_processStarters[id].Name; 
            MessageBox.Show($"{processName} {Resources.SchlugFehl}.\n{argsMessage}", Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error); 
        }

        private async Task TreatFinishedProcess(int id)
        {
            if (!m_processStarters.ContainsKey(id))
                return;
            // Only ModGenStarter processes lead to a model load; other processes finish without
            // any dialog.
            if(m_processStarters[id] is ModGenStarter modGenStarter)
            {
                await LoadModel(modGenStarter.ModelDirectoryName); 
            }
        }

        /// <summary>
        /// Example: the model name Run1 loads Run1.model from the current project's Workspace2D
        /// folder. Any answer other than Yes loads nothing.
        /// </summary>
        private async Task LoadModel(string modelName)
        {
            if(MessageBox.Show(Resources.FrageModellLaden, Resources.Frage, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            LayerLoader2DModel loader = new LayerLoader2DModel();
            string modelFileName = modelName + ".model";
            string modelFileFullName = Path.Combine(ProjectRepository.Instance.CurrentProject.Workspace2D, modelFileName); 
            Item2D item2d = new Item2D(Item2DType.Model, modelName, modelFileFullName);
            await loader.Load2DModel(item2d);
        }

        /// <summary>
        /// Unknown Ids are ignored, so a repeated Exited event does nothing.
        /// </summary>
        private void ProcessExited(MessageEventArgs args)
        {
            if (!m_processStarters.ContainsKey(((ProcessEventArgs)args).Id))
                return;
            var process = m_processStarters[((ProcessEventArgs)args).Id];
            RemoveProcess(process); 
        }

        private void RemoveProcess(IProcessStarter process)
        {
            if(m_processStarters.ContainsKey(process.Id))
            {
                m_processStarters.Remove(process.Id);
                process.Exited -= ProcessExited;
                process.Finished -= ProcessFinished;
            }
        }
    }
}
