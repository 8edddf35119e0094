/*
 * Waits on a named pipe for one simulation-finished message and raises SimulationFinished with its
 * parsed contents. Start hands the blocking read to a thread-pool thread. That thread waits for a
 * client, reads at most 1024 bytes, parses them as a SimulationFinishedDTO and stops after the
 * first message.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using Evdania.Simulation.Messages;

namespace FogProModule.Simulation;

class EvdaniaSimulationNamedPipeServer
{
  private readonly NamedPipeServerStream _pipe;
  private readonly string _pipeName;
  private bool _isStarted;

  public event EventHandler<Simulation2DEventArgs> SimulationFinished;

  public EvdaniaSimulationNamedPipeServer(string name)
  {
    _pipeName = name;
    _pipe = CreateStream();
  }
        
  public void Start()
  {
    // The flag makes repeated Start calls queue only one reader.
    if (_isStarted)
      return;

    _isStarted = true;
    ThreadPool.QueueUserWorkItem(ReadFromPipe);
  }

  private NamedPipeServerStream CreateStream()
  {
    return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024);
  }

  private void ReadFromPipe(object state)
  {
    try
    {
      while (_pipe is not null)
      {
        if (!_pipe.IsConnected)
        {
          _pipe.WaitForConnection();
        }

        const int bufferSize = 1024;
        var simulationFinished = new SimulationFinishedDTO();
        var size = simulationFinished.CalculateSize();
        var buffer = new byte[bufferSize];
        // A single read is taken as the whole message, so the message is parsed from only the
        // bytes this read returns.
        var readResult = _pipe.BeginRead(buffer, 0, bufferSize, null, null);
        var bytesInBuffer = _pipe.EndRead(readResult);
        var bytes = new byte[bytesInBuffer];
        Array.Copy(buffer, bytes, bytesInBuffer);

        var dto = SimulationFinishedDTO.Parser.ParseFrom(bytes);
        SimulationFinished?.Invoke(this, new Simulation2DEventArgs(dto));
        break;
      }
    }
    catch (Exception)
    {
    }
  }
}
