/*
 * Selects areas of the chosen types that lie inside the model boundary, optionally only those not
 * yet linked; the base class builds the boundary and runs the query, and this class supplies its
 * filter.
 */
namespace FogProModule.SelectionTools;

using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class implements the selection of areas
/// that are to be assigned.
/// </summary>
internal class AreaSelector : ModelBoundaryContainsSelector
{
  private readonly SelectAreaParameters _parameters;

  public AreaSelector(Geodatabase geodatabase, FogProMap map, SelectAreaParameters parameters)
    : base(geodatabase, map)
  {
    _parameters = parameters;
  }

  protected override string GetWhereClause(string className)
  {
    var types = _parameters.AreaTypesToAssign.Cast<int>();
    string typesFilter = $"Flaechentyp IN ({QueryHelper.CreateCommaSeparatedList(types)})";

    // An area counts as unassigned only when all three reference fields are null or -1.
    if (_parameters.SelectOnlyNotAssignedAreas)
    {
      typesFilter += " AND (HaltungRef IS NULL OR HaltungRef = -1)";
      typesFilter += " AND (RegenwasserbehandlungRef IS NULL OR RegenwasserbehandlungRef = -1)";
      typesFilter += " AND (EinzelflaecheRef IS NULL OR EinzelflaecheRef = -1)";
    }

    return typesFilter;
  }

  protected override List<string> TargetClassNames => new() { "FlaecheDO" };

  protected override double BufferDistance => 0;

  /// <summary>
  /// With no types chosen, SelectAsync returns early, so an empty IN list never reaches the query.
  /// </summary>
  protected override bool AnythingToAssign => 
    _parameters.AreaTypesToAssign.Any();
}
