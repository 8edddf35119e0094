/*
 * Pairs the two outputs of an overlap count run, a feature class and a table, and disposes both
 * together. Either may be null, since Dispose skips null members.
 */
using ArcGIS.Core.Data;
using System;

namespace FogProModule.Common.GeoprocessingMethods;

/// <summary>
/// Output of tool OverlapCount
/// </summary>
internal class OperlapCountOutput : IDisposable
{
  public OperlapCountOutput(FeatureClass mainFeatureClass, Table additionalTable)
  {
    MainFeatureClass = mainFeatureClass;
    AdditionalTable = additionalTable;
  }

  public FeatureClass MainFeatureClass { get; }
  public Table AdditionalTable { get; }

  public void Dispose()
  {
    MainFeatureClass?.Dispose();
    AdditionalTable?.Dispose();
  }
}
