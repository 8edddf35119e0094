/*
 * Tracks one simulation process: the constructor starts a pipe server named after its process id,
 * and the finish event asks whether to load the result from the current project's 2D workspace.
 */
using System;
using System.IO;
using System.Windows;
using FogProModule.Project;
using FogProModule.Visualization2D;
using FogProModule.Properties;

namespace FogProModule.Simulation;

internal class SimulationFinishedActions
{
  private readonly string _resultName;
  private readonly Action<int> _finishedCallback;
  private readonly int _processId;

  public SimulationFinishedActions(int processId, string resultName, Action<int> finishedCallback)
  {
    _processId = processId;
    _resultName = resultName;
    _finishedCallback = finishedCallback;
    
    // The pipe name is the process id as text, so process 4711 listens on pipe "4711".
    var namedPipeServer = new EvdaniaSimulationNamedPipeServer(processId.ToString());
    namedPipeServer.SimulationFinished += NamedPipeServer_SimulationFinished;
    namedPipeServer.Start();
  }
  
  private async void NamedPipeServer_SimulationFinished(object sender, Simulation2DEventArgs args)
  {
    try
    {
      var result = ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(Resources.Frage2DErgebnisLaden, Resources.Frage, MessageBoxButton.YesNo, MessageBoxImage.Question);
    
      if (result == MessageBoxResult.Yes)
      {
        // A result name of "Run1" maps to "Run1.result" inside the workspace folder.
        var fileName = _resultName + ".result";
        var filePath = Path.Combine(ProjectRepository.Instance.CurrentProject.Workspace2D, fileName);

        var item = new Item2D(Item2DType.Result, _resultName, filePath);
  
        var layerLoader2D = new LayerLoader2DResult();
        await layerLoader2D.Load2DResult(item);
      }

      // This is reached whether or not the user loads the result, so the entry is removed either
      // way, but an exception skips it and the entry stays.
      _finishedCallback(_processId);
    }
    catch (Exception exception)
    {
      Evdania.IO.Logger.Log.Message(exception);
      ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(exception.Message, Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }
}
