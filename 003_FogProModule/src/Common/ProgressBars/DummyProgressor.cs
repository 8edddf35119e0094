/*
 * No-op progressor for callers that need no progress display. Every call does nothing, the value
 * stays 0, and GetNextChild returns another dummy, so child requests never fail.
 */
namespace FogProModule.Common.ProgressBars;

internal class DummyProgressor : IFogProProgressor
{
  public void PrepareSimpleTaskSharing(int taskCount)
  {
  }

  public void PrepareWeightedTaskSharing(params int[] weights)
  {

  }

  public void PrepareOwnTask(long stepsCount)
  {

  }

  public void Step()
  {

  }

  public void Step(int steps)
  {

  }

  public void SetPosition(int percent)
  {

  }

  public IFogProProgressor GetNextChild()
  {
    return new DummyProgressor();
  }

  public void Update()
  {

  }

  public double CurrentValueStandardized => 0;
}
