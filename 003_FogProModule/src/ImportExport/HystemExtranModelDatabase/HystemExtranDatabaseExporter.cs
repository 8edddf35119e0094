/*
 * Exports the project's ExtranSystem to an SQLite model database. A copy of the installed
 * template.idbm is filled inside one edit operation on the queued task, project edits are then
 * saved, and the filled file is copied over the chosen path. Project edit listening is paused
 * while the operation executes.
 */
using ArcGIS.Core.Data;
using FogProModule.Common;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.GeometryUtils;
using FogProModule.Project;
using Evdania.Extran.Data.ExtranIO;
using System;
using System.IO;
using System.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;
using Project = ArcGIS.Desktop.Core.Project;
using Evdania.HE_Editor.Core;
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;

namespace FogProModule.ImportExport.HystemExtranModelDatabase
{
    class HystemExtranDatabaseExporter
    {
        private readonly FogProProject _project;
        private readonly ExtranSystem _extranSystem;
        private readonly SpatialReference _spatialReference;
        private readonly ArcGIS.Desktop.Core.Project _arcGISProject;

        public HystemExtranDatabaseExporter(FogProProject project)
        {
            _project = project;
            _extranSystem = project.ExtranSystem;
            _spatialReference = project.SpatialReference;
            _arcGISProject = project.ArcGISProProject;
        }

        public async Task Export(string databasePath, IFogProProgressor progressor)
        {
            string? renamedDatabase = null;
            // The temporary path is captured in a local because the later copy step, run as a
            // separate queued task, needs it after the write has finished.
            await QueuedTaskProxy.Run(() =>
            {
                renamedDatabase = ExportToTemporaryDatabase(progressor);
            }, progressor);
            await _arcGISProject.SaveEditsAsync();
            await QueuedTaskProxy.Run(() =>
            {
                File.Copy(renamedDatabase, databasePath, true);
            });
        }

        private string ExportToTemporaryDatabase(IFogProProgressor progressor)
        {
            using var resourceDatabaseProvider = new RenamedDatabaseProvider(Path.Combine(AssemblyHelper.InstallationPath, "SqliteTemplate", "template.idbm"));
            string temporaryDatabase = resourceDatabaseProvider.PathToCopy;

            // Opens the temporary copy, not the target file, so the target is written only by the
            // final File.Copy.
            var tableProvider = new SqliteTableProvider(temporaryDatabase);

            var operation = ProxyFactoryHolder.Current.Factory.GetEditOperation();

            // Every table that backs an entity type is opened here and passed to the edit
            // operation as the datasets it edits. These handles are disposed after the operation
            // succeeds.
            var allTablesInDatabase = tableProvider.GetAllTableDatasets();

            operation.Callback(context =>
            {
                DeleteVariables(tableProvider);

                ExtranSystemToSqliteDatabase extranSystemToDatabase =
                    new ExtranSystemToSqliteDatabase(_extranSystem, tableProvider, new NetTopoGeometryConverter2(), _spatialReference);
                extranSystemToDatabase.WriteToDatabase(progressor, null, false);
            }, allTablesInDatabase);

            // Listening is paused only around Execute, the call that runs the callback's delete
            // and write.
            _project.SuspendListeningToEditEvents();
            bool success = operation.Execute();
            _project.ResumeListeningToEditEvents();

            if (!success)
            {
                throw new Exception(Properties.Resources.FehlerBeimSpeichernDerHEDatenbank);
            }

            tableProvider.Dispose();

            foreach (var dataset in allTablesInDatabase)
            {
                dataset.Dispose();
            }

            return temporaryDatabase;
        }

        private void DeleteVariables(ITableProvider tableProvider)
        {
            using ITable variablenTable = tableProvider.GetTable("EVDANIA$VARIABLEN");
            // An empty QueryFilter has no where clause, so every row of the table is deleted.
            variablenTable.Delete(new ArcGIS.Core.Data.QueryFilter());
        }
    }
}
