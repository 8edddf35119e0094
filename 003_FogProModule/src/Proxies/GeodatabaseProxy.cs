/*
 * Wraps a file geodatabase opened from a connection path, opening datasets as table or feature
 * class proxies and reporting which table names it holds. Names come from both the table and
 * feature class definition lists, so both kinds count. The proxy owns the geodatabase and disposes
 * it, while InternalGeodatabase gives other code the platform object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class GeodatabaseProxy : IGeodatabase
{
    private readonly Geodatabase _geodatabase;

    public GeodatabaseProxy(FileGeodatabaseConnectionPath connectionPath)
    {
        _geodatabase = new Geodatabase(connectionPath);
    }

    public ITable OpenDataset(string name)
    {
        Table innerTable = _geodatabase.OpenDataset<Table>(name);
        // FeatureClass derives from Table, so its arm must come before the Table arm to yield a
        // FeatureClassProxy.
        return innerTable switch
        {
            FeatureClass fc => new FeatureClassProxy(fc),
            Table tb => new TableProxy(tb),
            _ => throw new Exception($"Dataset {name} not found or not supported")
        };
    }

    public bool ContainsTable(string name)
    {
        IReadOnlyList<TableDefinition> tableDefinitions =
            _geodatabase.GetDefinitions<TableDefinition>();
        IReadOnlyList<FeatureClassDefinition> ftDefinitions =
            _geodatabase.GetDefinitions<FeatureClassDefinition>();
        // Names are compared with ==, so the match is exact and case-sensitive.
        bool contains = tableDefinitions.Any(t => t.GetName() == name)
                        || ftDefinitions.Any(t => t.GetName() == name);
        // The answer is computed first so that the definitions can be disposed before returning.
        foreach (TableDefinition definition in tableDefinitions)
        {
            definition.Dispose();
        }

        foreach (FeatureClassDefinition featureClassDefinition in ftDefinitions)
        {
            featureClassDefinition.Dispose();
        }

        return contains;
    }

    public HashSet<string> GetTableNames()
    {
        IReadOnlyList<TableDefinition> tableDefinitions =
            _geodatabase.GetDefinitions<TableDefinition>();
        IReadOnlyList<FeatureClassDefinition> ftDefinitions =
            _geodatabase.GetDefinitions<FeatureClassDefinition>();

        // This is a set, so a name present in both definition lists appears once.
        var tableNames = new HashSet<string>();
        foreach (TableDefinition tableDefinition in tableDefinitions)
        {
            tableNames.Add(tableDefinition.GetName());
        }

        foreach (FeatureClassDefinition definition in ftDefinitions)
        {
            tableNames.Add(definition.GetName());
        }

        return tableNames;
    }

    public Uri GetPath()
    {
        return _geodatabase.GetPath();
    }

    public Geodatabase InternalGeodatabase => _geodatabase;

    public void Dispose()
    {
        _geodatabase?.Dispose();
    }
}
