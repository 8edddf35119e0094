/*
 * Selects SchachtDO features, and optionally SpeicherschachtDO and VersickerungselementDO, that
 * lie inside the model boundary shrunk inward by a given distance.
 */
using System.Collections.Generic;
using ArcGIS.Core.Data;
using FogProModule.Project;

namespace FogProModule.SelectionTools;

internal class NodeSelector : ModelBoundaryContainsSelector
{
  private readonly bool _considerStorages;

  public NodeSelector(Geodatabase geodatabase, FogProMap map, bool considerStorages, double distanceFromBoundary)
    : base(geodatabase, map)
  {
    _considerStorages = considerStorages;
    // The distance is negated so the base class buffers inward: a distance of 5 shrinks the
    // boundary by 5 units, which keeps nodes near its edge out.
    BufferDistance = -distanceFromBoundary;
  }

  protected override List<string> TargetClassNames
  {
    get
    {
      var names = new List<string>() { "SchachtDO" };
      if (_considerStorages)
      {
        names.Add("SpeicherschachtDO");
        names.Add("VersickerungselementDO");
      }
      return names;
    }
  }

  protected override string GetWhereClause(string targetClassName)
  {
    string statusClause = "Planungsstatus IN " +
      " (0, 1, 2)";

    // Only SchachtDO also requires DruckdichterDeckel = 0, and the other classes use the status
    // clause alone.
    return
      targetClassName != "SchachtDO" ? statusClause
      : "DruckdichterDeckel = 0" +
      $" AND {statusClause}";
  }

  protected override double BufferDistance { get; }
  protected override bool AnythingToAssign => true;
}
