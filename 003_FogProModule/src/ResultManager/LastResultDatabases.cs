/*
 * Keeps a map from result database file paths to user-given names and mirrors it in a
 * LASTRESULTDATABASEFILES table inside the project's result geodatabase. Read opens the result
 * geodatabase, or first creates it when editing is enabled. It then makes sure the table exists
 * and loads its rows into the map. Save replaces the map and, when editing is enabled, Update
 * rewrites the whole table from it. Lookups and the existing-files filter work only on the
 * in-memory map, so they see nothing from the table until Read has run. Table access runs on the
 * ArcGIS Pro worker thread through QueuedTask.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.Project;
using Evdania.IO.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Geodatabase = FogProModule.Proxies.GeodatabaseProxy;

namespace FogProModule.ResultManager
{
    internal class LastResultDatabases
    {
        private FogProProject _project;
        private static readonly string TableName = "LASTRESULTDATABASEFILES";
        private static readonly string DatabaseFileFieldName = "DATABASEFILE";
        private static readonly string UserProvidedNameFieldName = "USERPROVIDEDNAME";

        /// <summary>
        /// When false, nothing is written: Read creates neither the geodatabase nor the table, Save
        /// only keeps the map in memory, and the table creation step returns at once.
        /// </summary>
        internal bool IsEditingEnabled { get; set; } = true;
        
        /// <summary>
        /// Keys are database file paths and values the names users gave them; a value may be null,
        /// which Update stores as a database null.
        /// </summary>
        private Dictionary<string, string> lastDatabaseFiles = new Dictionary<string, string>();
        
        public LastResultDatabases(FogProProject project)
        {
            this._project = project;
        }
        
        internal async Task Read()
        {
            // Without a result geodatabase there is no stored list to load, so at most the empty
            // geodatabase and table are created and the map stays as it is.
            if (!_project.HasResultGdb)
            {
                if (IsEditingEnabled)
                {
                    await _project.CreateResultGeodatabaseAsync(null);
                    await _project.OpenResultGeodatabaseAsync(null);
                    await CreateLastResultDatabasesTableAsync(null);
                }   

                return;
            }
            
            await _project.OpenResultGeodatabaseAsync(null);
            // Ensures the table exists before reading, since ReadTable opens it by name.
            await CreateLastResultDatabasesTableAsync(null);
            await ReadTable();
        }

        public string GetUserProvidedName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;

            // An exact key match is tried first, before any path resolving.
            if (lastDatabaseFiles.ContainsKey(fileName)) return lastDatabaseFiles[fileName];

            //check if file path is the same but format is different
            var fileInfo = new FileInfo(fileName);
            // Each stored key is resolved through FileInfo.FullName to an absolute path, so a
            // lookup of C:\b.gdb finds a key stored as C:\a\..\b.gdb; the search is linear in the
            // number of stored files.
            foreach (string path in lastDatabaseFiles.Keys)
            {
                var pathInfo = new FileInfo(path);
                if (fileInfo.FullName == pathInfo.FullName) return lastDatabaseFiles[path];
            }

            return null;
        }
        internal Dictionary<string, string> LastDatabaseFiles 
        { 
            get => lastDatabaseFiles;
            set { lastDatabaseFiles = value; }
        }

        internal Dictionary<string, string> ExistingLastDatabaseFiles
        {
            get
            {
                // Builds a fresh dictionary on every get, keeping only entries whose path exists
                // as a file at that moment; a directory path does not pass File.Exists.
                Dictionary<string, string> existing = new Dictionary<string, string>();
                foreach (string dbFile in lastDatabaseFiles.Keys)
                {
                    if (System.IO.File.Exists(dbFile)) existing.Add(dbFile, lastDatabaseFiles[dbFile]);
                }
                return existing;
            }
        }

        internal async Task Save(Dictionary<string, string> databaseFiles)
        {
            // Keeps the passed dictionary itself, not a copy, so later changes by the caller show
            // up here and in the next Update.
            LastDatabaseFiles = databaseFiles;
            if (IsEditingEnabled)
            {
                await Update();
            }
        }

        public async Task Update()
        {
            // Expects the table to already exist, as Read or CreateLastResultDatabasesTableAsync
            // creates it.
            Geodatabase gdbProxy = _project.ResultGeodatebase as Geodatabase;
            var resultGdb = gdbProxy.InternalGeodatabase;
            
            // On the worker thread the table is cleared and refilled, so it ends up holding
            // exactly the current map with no rows left for files that were removed from it.
            await QueuedTask.Run(() =>
            {
                // open table
                using (var table = resultGdb.OpenDataset<ArcGIS.Core.Data.Table>(TableName))
                {
                    // delete rows
                    table.DeleteRows(new QueryFilter());

                    var databasesKeys = lastDatabaseFiles.Keys;
                    // insert rows
                    using (RowBuffer buffer = table.CreateRowBuffer())
                    {
                        // One row buffer is reused: both fields are set again for each entry
                        // before CreateRow writes a new row from it.
                        foreach (var database in databasesKeys)
                        {
                            buffer[DatabaseFileFieldName] = database;
                            // The cast to object lets the null check choose DBNull.Value for an
                            // entry without a name.
                            buffer[UserProvidedNameFieldName] = (object)lastDatabaseFiles[database] ?? DBNull.Value;
                            table.CreateRow(buffer);
                        }
                    }
                }
            },TaskCreationOptions.None);
        }

        public async Task CreateLastResultDatabasesTableAsync(IFogProProgressor progressor)
        {
            await FogProModule.Proxies.QueuedTaskProxy.Run(() => 
            {
                CreateLastResultDatabasesTable();
            }, progressor, TaskCreationOptions.None);
        }

        private void CreateLastResultDatabasesTable()
        {
            // Both guards make repeated calls harmless: with editing off, or with the table
            // already present, nothing changes.
            if (IsEditingEnabled == false) return;

            if (_project.ResultGeodatebase.ContainsTable(TableName)) return;

            Geodatabase proxy = _project.ResultGeodatebase as Geodatabase;
            var resultGdb = proxy.InternalGeodatabase;

            //Define the schema
            FieldDescription field_Id = FieldDescription.CreateObjectIDField();

            // The schema holds an object id, a path field of up to 1024 characters and a name
            // field of up to 256.
            FieldDescription field_DatabaseFile = FieldDescription.CreateStringField(DatabaseFileFieldName, 1024);

            FieldDescription field_UserProvidedName = FieldDescription.CreateStringField(UserProvidedNameFieldName, 256);

            
            List<FieldDescription> fields = new List<FieldDescription> { field_Id, field_DatabaseFile, field_UserProvidedName };

            TableDescription tableDescription = new TableDescription(TableName, fields);
            SchemaBuilder builder = new SchemaBuilder(resultGdb);

            //Create the table.
            builder.Create(tableDescription);

            //Execute the DDL
            bool success = builder.Build();
            // A failed build throws nothing here; the builder's messages are only logged.
            if (!success)
            {
                foreach (var message in builder.ErrorMessages)
                {
                    Log.Message(message);
                }
            }
        }

        private async Task ReadTable()
        {
            try
            {
                await QueuedTask.Run(() =>
                {
                    Geodatabase gdbProxy = _project.ResultGeodatebase as Geodatabase;
                    var resultGdb = gdbProxy.InternalGeodatabase;
                    // Only the two fields are fetched, sorted by the user-given name; the cursor
                    // is a recycling one, so each row is read and disposed before moving on.
                    using (var table = resultGdb.OpenDataset<ArcGIS.Core.Data.Table>(TableName))
                    {
                        //return subfields
                        QueryFilter queryFilter = new QueryFilter()
                        {
                            SubFields = DatabaseFileFieldName + ", " + UserProvidedNameFieldName,
                            PostfixClause = "ORDER BY " + UserProvidedNameFieldName
                        };

                        using (RowCursor cursor = table.Search(queryFilter, true))
                        {
                            while (cursor.MoveNext())
                            {
                                using (Row row = cursor.Current)
                                {
                                    var databaseFile = Convert.ToString(row[DatabaseFileFieldName]);
                                    var shortUserProvidedName = Convert.ToString(row[UserProvidedNameFieldName]);

                                    // Remove then Add lets a later row for the same path replace
                                    // an earlier one instead of throwing on a duplicate key;
                                    // entries already in the map stay unless overwritten, and a
                                    // null name comes back as an empty string.
                                    lastDatabaseFiles.Remove(databaseFile);
                                    lastDatabaseFiles.Add(databaseFile, shortUserProvidedName);
                                    
                                }
                            }
                        }
                    }
                }, TaskCreationOptions.None);
            }
            catch (Exception exception)
            {
                // Any failure while reading is logged and swallowed, so Read completes with
                // whatever rows were loaded before the error.
                Log.Message(exception.Message);
                return;
            }
        }
    }
}
