/*
 * Base of a tree of progress reporters valued 0 to 100. A node either steps through its own task
 * after PrepareOwnTask, or splits its range among children after one of the sharing methods and
 * hands them out in order with GetNextChild. A sharing node's value is the share-weighted sum of
 * its children, recomputed in Update. A stepping node keeps the value it stepped to. Subclasses
 * choose the child type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.Common.ProgressBars
{
  internal abstract class FogProProgressor : IFogProProgressor
  {
    public const double StandardMaxValue = 100.0;

    private List<IFogProProgressor> _childs = new();
    protected abstract IFogProProgressor CreateChildInstance();

    private double _currentValue = 0;
    private double _delta = 1;
    private int _percentage = 0;

    /// <summary>
    /// Null means the node runs its own task; otherwise there is one fraction per expected child,
    /// and the fractions sum to 1.
    /// </summary>
    private double[] _shares = null;

    /// <summary>
    /// Current standardized value (0-100).
    /// </summary>
    public double CurrentValueStandardized => _currentValue;

    public void PrepareSimpleTaskSharing(int taskCount)
    {
      _shares = new double[taskCount];
      var equalShare = (1.0 / taskCount);
      for (int i = 0; i < taskCount; i++)
      {
        _shares[i] = equalShare;
      }
    }

    public void PrepareWeightedTaskSharing(params int[] weights)
    {
      double totalWeights = weights.Sum();
      // Example: weights 1 and 3 give shares 0.25 and 0.75.
      _shares = weights.Select(w => w / totalWeights).ToArray();
    }

    public void PrepareOwnTask(long stepsCount)
    {
      _shares = null;

      _currentValue = 0;
      // Example: 3 steps give 33.33 per step. A count of 0 gives infinity, clamped to 100, and a
      // negative count gives a delta clamped to 0.
      _delta = StandardMaxValue / stepsCount;
      _delta = Math.Max(_delta, 0);
      _delta = Math.Min(_delta, StandardMaxValue);
    }

    public void Step()
    {
      if (_shares != null)
      {
        throw new InvalidOperationException("Stepping progress for progress with shares not allowed");
      }


      _currentValue += _delta;

      // Only update at integer percent changes
      int newPercentage = Convert.ToInt32(Math.Floor(_currentValue));

      if (newPercentage > _percentage)
      {
        _percentage = newPercentage;
        Update();
      }
    }

    public void Step(int steps)
    {
      for (int i = 0; i < steps; i++)
      {
        Step();
      }
    }

    public void SetPosition(int percent)
    {
      _currentValue = _percentage = percent;
      Update();
    }

    public IFogProProgressor GetNextChild()
    {
      if (_childs.Count >= _shares.Length)
      {
        throw new InvalidOperationException("Number of shares is exceeded");
      }

      var childInstance = CreateChildInstance();
      _childs.Add(childInstance);
      return childInstance;
    }

    public virtual void Update()
    {
      if (_shares == null)
      {
        // Own task - has own delta to update
        return;
      }

      double value = 0;
      for (int i = 0; i < _childs.Count; i++)
      {
        var child = _childs[i];
        // Children not yet created add nothing. With shares 0.25 and 0.75 and children at 100 and
        // 40, the value is 25 + 30 = 55.
        value += child.CurrentValueStandardized * _shares[i];
      }

      _currentValue = value;
    }
  }
}
