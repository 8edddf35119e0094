/*
 * Keeps one SimulationFinishedActions per started process id. Each entry removes itself through
 * the callback when done, and a reused id overwrites the earlier entry.
 */
using System.Collections.Generic;
using Evdania.HE_Editor.Core;

namespace FogProModule.Simulation;

class EvdaniaSimulationCustomActions : IEvdaniaSimulationCustomActions
{
  private readonly Dictionary<int, SimulationFinishedActions> _simulationFinishedActions = new();

  public void OnProcessStarted(int processId, string resultName)
  {
    _simulationFinishedActions[processId] = new SimulationFinishedActions(processId, resultName, id =>
    {
      _simulationFinishedActions.Remove(id);
    });
  }
}
