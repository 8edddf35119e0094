/*
 * Selects features that lie fully inside the merged model boundary and match a where clause for
 * each class. SelectAsync first asks the subclass whether anything is to be assigned.
 * GetFilterGeometry then unions every boundary polygon on the ArcGIS worker thread and applies the
 * subclass's buffer. Each target class is queried with that geometry and its own where clause.
 */
namespace FogProModule.SelectionTools;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project;
using FogProModule.Properties;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

/// <summary>
/// This is a base class for the selection of features that are
/// <ul>
/// <li>contained by model boundary polygons and</li>
/// <li>satisfy a where clause</li>
/// </ul>
/// or with a given exclusion buffer first.
/// </summary>
internal abstract class ModelBoundaryContainsSelector
{
  private readonly Geodatabase _geodatabase;
  private readonly FogProMap _map;
  
  protected ModelBoundaryContainsSelector(Geodatabase geodatabase, FogProMap map)
  {
    _geodatabase = geodatabase;
    _map = map;
  }

  public async Task SelectAsync()
  {
    if (!AnythingToAssign)
      return;

    var modelBoundarySelection = await GetFilterGeometry();

    // A geodatabase with no boundary features yields null, which is reported as an error instead
    // of querying without a spatial limit.
    if (modelBoundarySelection is null)
      throw new Exception(Resources.KeineModellgrenzeVorhanden);

    foreach (string targetClassName in TargetClassNames)
    {
      var spatialQueryFilter = new SpatialQueryFilter
      {
        WhereClause = GetWhereClause(targetClassName),
        SpatialRelationship = SpatialRelationship.Contains,
        FilterGeometry = modelBoundarySelection
      };

      await _map.SelectFeaturesAsync(targetClassName, spatialQueryFilter, SelectionCombinationMethod.New);
    }
  }

  private async Task<Geometry> GetFilterGeometry()
  {
    Geometry modelBoundarySelection = null;
    await QueuedTask.Run(() =>
    {
      using var modelBoundaryCursor = _geodatabase
        .OpenDataset<FeatureClass>("Modellgrenze2D")
        .Search();
      while (modelBoundaryCursor.MoveNext())
      {
        var feature = (Feature)modelBoundaryCursor.Current;
        var shape = feature.GetShape();
        // The first shape seeds the result and each later shape is unioned into it, so two
        // boundary polygons become one geometry.
        modelBoundarySelection =
          modelBoundarySelection is null
          ? shape
          : GeometryEngine.Instance.Union(modelBoundarySelection, shape);
      }
    });

    // A positive distance grows the boundary and a negative one shrinks it, while zero skips
    // buffering.
    if (BufferDistance != 0 && modelBoundarySelection is not null)
      modelBoundarySelection = GeometryEngine.Instance.Buffer(modelBoundarySelection, BufferDistance);

    return modelBoundarySelection;
  }

  protected abstract List<string> TargetClassNames { get; }
  protected abstract string GetWhereClause(string targetClassName);
  protected abstract double BufferDistance { get; }
  protected abstract bool AnythingToAssign { get; }
}
