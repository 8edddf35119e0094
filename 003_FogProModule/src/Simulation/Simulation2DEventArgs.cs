/*
 * Carries the parsed simulation-finished message from the pipe server to its SimulationFinished
 * subscribers.
 */
using System;
using Evdania.Simulation.Messages;

namespace FogProModule.Simulation;

public class Simulation2DEventArgs : EventArgs
{
  public SimulationFinishedDTO Data { get; }

  public Simulation2DEventArgs(SimulationFinishedDTO finishedDTO)
  {
    Data = finishedDTO;
  }
}
