/*
 * Imports simulation result tables into the project's result geodatabase as feature classes.
 * Import makes sure a result geodatabase exists and turns the given name into a valid prefix. It
 * then runs four imports in fixed order: Schacht, Haltung, StrAbla and RWB. Each import loads a
 * named SQL query, runs it through the client against one database and hands the reply to
 * ProtobufFeatureClassAdapter with the project's spatial reference.
 */
using ArcGIS.Desktop.Framework.Dialogs;
using FogPro.Grpc;
using FogProModule.Common.Utils;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.Properties;
using FogProModule.ResultManager.ExtranResultQueryDefinitions;
using System.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.ViewerSrv.Proto;

namespace FogProModule.ResultManager;

internal class ResultImporter
{
    /// <summary>
    /// Supplies the result geodatabase and the spatial reference for every created feature class.
    /// </summary>
    private FogProProject _project;
    /// <summary>
    /// Runs each result query against the database at the given path.
    /// </summary>
    private Client _client;

    internal ResultImporter(FogProProject project, Client client)
    {
        _project = project;
        _client = client;
    }

    // Wir nutzen die gRPC-gestützte ViewerSrv-Abfrage für alle tabularen Daten
    // und konvertieren diese in FeatureClasses.
    internal async Task Import(string dbPath, string featureClassName)
    {
        // Without a result geodatabase it is created first and then opened, so the imports below
        // have a target.
        if (!_project.HasResultGdb)
        {
            await _project.CreateResultGeodatabaseAsync(null);
            await _project.OpenResultGeodatabaseAsync(null);
        }

        // A null result ends the import silently, with no feature class written and no message
        // shown.
        featureClassName = ArcGISProDescriptorValidator.MakeDescriptorValid(featureClassName);
        if (featureClassName == null) return;

        // Through the as cast, gdb is null if the result geodatabase is not a GeodatabaseProxy,
        // and that null is passed to every adapter.
        var gdb = _project.ResultGeodatebase as GeodatabaseProxy;

        // A failed step shows the message but does not stop the later ones, so if only the Haltung
        // import fails, one message appears and StrAbla and RWB are still imported.
        if (!await ImportNodeData(dbPath, featureClassName, gdb))
        {
            MessageBox.Show(Resources.ErgebnisImportFehler);
        }
        if (!await ImportLinkData(dbPath, featureClassName, gdb))
        {
            MessageBox.Show(Resources.ErgebnisImportFehler);
        }
        if (!await ImportStrAblaData(dbPath, featureClassName, gdb))
        {
            MessageBox.Show(Resources.ErgebnisImportFehler);
        }
        // RWB
        if (!await ImportRwbData(dbPath, featureClassName, gdb))
        {
            MessageBox.Show(Resources.ErgebnisImportFehler);
        }
    }

    private async Task<bool> ImportNodeData(string dbName, string featureClassPrefix, GeodatabaseProxy gdb)
    {
        var query = await ResultQueryDefinitionManager.GetQuery("Ergebnis_Schacht.sql");
        var tabular = await _client.GetTabularData(dbName, "EXTRAN", query);
        // A missing reply, one whose status is not successful or a feature class that cannot be
        // created is reported as false.
        if (tabular == null || tabular.Status?.Success != true) return false;

        var adapter = new ProtobufFeatureClassAdapter(tabular, gdb, _project.SpatialReference);
        // With prefix "Lauf1", the shafts go into "Lauf1_Schacht".
        var featureClassName = featureClassPrefix + "_Schacht";
        return await adapter.ToFeatureClass(featureClassName, ArcGIS.Core.Geometry.GeometryType.Point);
    }

    private async Task<bool> ImportRwbData(string dbName, string featureClassPrefix, GeodatabaseProxy gdb)
    {
        var query = await ResultQueryDefinitionManager.GetQuery("Ergebnis_Rwb.sql");
        // Unlike the other three imports, this query runs against "HYSTEM" rather than "EXTRAN".
        var tabular = await _client.GetTabularData(dbName, "HYSTEM", query);
        if (tabular == null || tabular.Status?.Success != true) return false;

        var adapter = new ProtobufFeatureClassAdapter(tabular, gdb, _project.SpatialReference);
        var featureClassName = featureClassPrefix + "_RWB";
        return await adapter.ToFeatureClass(featureClassName, ArcGIS.Core.Geometry.GeometryType.Point);
    }

    private async Task<bool> ImportLinkData(string dbName, string featureClassPrefix, GeodatabaseProxy gdb)
    {
        var query = await ResultQueryDefinitionManager.GetQuery("Ergebnis_Haltung.sql");
        var tabular = await _client.GetTabularData(dbName, "EXTRAN", query);
        if (tabular == null || tabular.Status?.Success != true) return false;

        var adapter = new ProtobufFeatureClassAdapter(tabular, gdb, _project.SpatialReference);
        var featureClassName = featureClassPrefix + "_Haltung";
        // Haltung rows become polylines, while the other three imports create point feature
        // classes.
        return await adapter.ToFeatureClass(featureClassName, ArcGIS.Core.Geometry.GeometryType.Polyline);
    }

    private async Task<bool> ImportStrAblaData(string dbName, string featureClassPrefix, GeodatabaseProxy gdb)
    {
        var query = await ResultQueryDefinitionManager.GetQuery("Ergebnis_StrAbla.sql");
        var tabular = await _client.GetTabularData(dbName, "EXTRAN", query);
        if (tabular == null || tabular.Status?.Success != true) return false;

        var adapter = new ProtobufFeatureClassAdapter(tabular, gdb, _project.SpatialReference);
        var featureClassName = featureClassPrefix + "_StrAbla";
        return await adapter.ToFeatureClass(featureClassName, ArcGIS.Core.Geometry.GeometryType.Point);
    }
}
