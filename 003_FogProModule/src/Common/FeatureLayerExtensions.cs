/*
 * Extension methods for feature layers. GetEnvelope searches the layer with a filter and unions
 * the extents of the returned geometries. It uses GetOriginFeatureClass to find the shape field
 * name; that method follows any chain of joins back to the base feature class. Join objects and
 * intermediate tables picked up along the way are collected in a list and disposed before
 * GetOriginFeatureClass returns.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace FogProModule.Common;

internal static class FeatureLayerExtensions
{
    /// <summary>
    /// Returns null when the search yields no rows, or when no row holds a geometry. Otherwise it
    /// returns the running union: extents (0,0)-(1,1) and (2,2)-(3,3) give (0,0)-(3,3).
    /// </summary>
    public static Envelope GetEnvelope(this FeatureLayer fl, QueryFilter filter)
    {
        using (fl.GetTable())
        using (var cursor = fl.Search(filter))
        {
            Envelope extent = null;
            using (var fc = fl.GetOriginFeatureClass())
            using (var fcDef = fc.GetDefinition())
            {
                var shapeField = fcDef.GetShapeField();
                while (cursor.MoveNext())
                {
                    // Rows whose shape value is null or not a Geometry are skipped instead of
                    // breaking the union.
                    if (!(cursor.Current[shapeField] is Geometry geometry)) continue;

                    extent = extent == null ? geometry.Extent : extent.Union(geometry.Extent);
                }

                return extent;
            }
        }
    }

    /// <summary>
    /// Returns null for a null layer, for a layer with no feature class, or when the table at the
    /// end of the chain is not a feature class.
    /// </summary>
    public static FeatureClass GetOriginFeatureClass(this FeatureLayer featureLayer)
    {
        if (featureLayer is null)
        {
            return null;
        }

        var disposables = new List<IDisposable>();
        try
        {
            Table table = featureLayer.GetFeatureClass();
            if (table is null)
            {
                return null;
            }

            // Each pass replaces the current table with its join's origin table. The loop stops
            // once a table is not joined, or when the join or its origin table is null.
            while (table.IsJoinedTable())
            {
                var join = table.GetJoin();
                if (join is null)
                {
                    break;
                }

                disposables.Add(join);

                var originTable = join.GetOriginTable();
                if (originTable is null)
                {
                    break;
                }

                //make sure to dispose the intermediate joined tables, but not the one from the feature layer
                if (!ReferenceEquals(table, featureLayer.GetFeatureClass()))
                {
                    disposables.Add(table);
                }
                table = originTable;
            }

            // A final table that is not a feature class is disposed here, and the result is null.
            var result = table as FeatureClass;
            if (!(table is FeatureClass))
            {
                table.Dispose();
            }
            return result;
        }
        catch (Exception)
        {
            // On any exception the collected joins and tables are disposed and null is returned.
            foreach (var disposable in disposables)
            {
                disposable?.Dispose();
            }
            return null;
        }
        finally
        {
            foreach (var disposable in disposables)
            {
                disposable?.Dispose();
            }
        }
    }
}
