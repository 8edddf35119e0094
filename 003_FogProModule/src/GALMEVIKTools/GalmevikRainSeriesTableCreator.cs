/*
 * Converts a saved .2dr rain series file into a new geodatabase table with one row per series key.
 * The caller supplies a view model holding the file name, target geodatabase and table name.
 * Inside QueuedTaskProxy, ExecuteInner validates these, reads the rain series, refuses an existing
 * table, builds the table schema with an index on ID, and inserts the rows while the progressor
 * steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.Utils;
using FogProModule.Exceptions;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using FogProModule.Project;
using FogProModule.Proxies;


namespace FogProModule.GALMEVIKTools
{
    internal class GalmevikRainSeriesTableCreator
    {
        private readonly FogProProject _project;
        private readonly MakeOakTableViewModel _viewModel;

        public GalmevikRainSeriesTableCreator(FogProProject project, MakeOakTableViewModel viewModel)
        {
            _project = project;
            _viewModel = viewModel;
        }

        public async Task ExecuteAsync()
        {
            using FogProModule.Common.ProgressBars.RootProgressor mainProgressor =
                new RootProgressor("Tabelle aus Regenreihe erstellen", false);
            await QueuedTaskProxy.Run(() => { ExecuteInner(mainProgressor); }, mainProgressor);
        }

        /// <summary>
        /// Invalid input throws ValidationException before the file is read, but the check for an
        /// existing table only runs after the rain series has been loaded.
        /// </summary>
        private void ExecuteInner(FogProProgressor progressor)
        {
            string filename = _viewModel.SelectedItem?.Name;
            string gdbPath = _viewModel.TargetGeodatabasePath;
            string tableName = _viewModel.TableName;

            if (string.IsNullOrEmpty(filename))
            {
                throw new ValidationException("Keine Regenreihendatei angegeben");
            }

            // Only existence is checked; a file geodatabase is a directory, so Directory.Exists is
            // the test used here.
            if (!Directory.Exists(gdbPath))
            {
                throw new ValidationException("Die Geodatabase muss existieren");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ValidationException("Keine Tabelle angegeben");
            }

            if (!CheckTableName(tableName))
            {
                throw new ValidationException($"Der Name der Tabelle \"{tableName}\" enthält ungültige Zeichen.");
            }
            
            string rainSeriesFilePath = Path.Combine(_project.Workspace2D, filename + ".2dr");

            using FileStream rainSeriesFile = File.OpenRead(rainSeriesFilePath);
            RainSeries2DWriter reader = new RainSeries2DWriter();
            // Only the rain series dictionary keyed by int is kept; the other values that
            // ReadFromStream returns are discarded.
            reader.ReadFromStream(rainSeriesFile, out _, out Dictionary<int, double[]> rainSeries, out _);


            using Geodatabase gdb =
                new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_viewModel.TargetGeodatabasePath)));
            if (GeodatabaseHelper.TableExists(gdb, tableName))
            {
                throw new ValidationException("Die Tabelle \"" + tableName + "\" existiert bereits.");
            }

            using Table outTable = CreateRainSeriesTable(gdb, tableName);

            WriteRainSeriesToTable(rainSeries, outTable, progressor);
        }

        /// <summary>
        /// The name is tested by whether the TableDescription constructor accepts it; any exception
        /// counts as an invalid name.
        /// </summary>
        private bool CheckTableName(string tableName)
        {
            try
            {
                TableDescription td = new TableDescription(tableName, new List<FieldDescription>());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The schema is an integer ID column plus one double column per time step, named R0, R1
        /// and so on up to NUMBER_OF_TIMESTEPS minus one, and an index named "IDX" on ID.
        /// </summary>
        private Table CreateRainSeriesTable(Geodatabase gdb, string tableName)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(gdb);
            List<FieldDescription> colDescriptions = new List<FieldDescription>();
            colDescriptions.Add(new FieldDescription("ID", FieldType.Integer));
            for (int i = 0; i < GalmevikConstants.NUMBER_OF_TIMESTEPS; i++)
            {
                FieldDescription field = new FieldDescription($"R{i}", FieldType.Double);
                colDescriptions.Add(field);
            }

            TableDescription description = new TableDescription(tableName, colDescriptions);
            TableToken tokenTable = schemaBuilder.Create(description);

            AttributeIndexDescription idIndexDescription =
                new AttributeIndexDescription("IDX", new TableDescription(tokenTable), new List<string> {"ID"});
            schemaBuilder.Create(idIndexDescription);

            // Nothing is created until Build runs; false means the table and index were not made,
            // and that raises an exception with the table name.
            bool result = schemaBuilder.Build();
            if (!result)
            {
                throw new Exception(string.Format(Properties.Resources.FehlerBeimErstellenVonTabelle, tableName));
            }

            // The table is opened again by name, so the caller owns and disposes the returned
            // handle.
            return gdb.OpenDataset<Table>(tableName);
        }

        private void WriteRainSeriesToTable(Dictionary<int, double[]> rainSeries, Table table,
            IFogProProgressor progressor)
        {
            // One progress step per series key, each step made before its row is inserted.
            progressor.PrepareOwnTask(rainSeries.Count);
            using RowBuffer rowBuffer = table.CreateRowBuffer();
            using InsertCursor insertCursor = table.CreateInsertCursor();
            foreach (KeyValuePair<int, double[]> entry in rainSeries)
            {
                progressor.Step();
                // Every value array must hold at least NUMBER_OF_TIMESTEPS entries, or indexing it
                // fails.
                for (int i = 0; i < GalmevikConstants.NUMBER_OF_TIMESTEPS; i++)
                {
                    rowBuffer["ID"] = entry.Key;
                    rowBuffer[$"R{i}"] = entry.Value[i];
                }

                // The single row buffer is reused and overwritten for each key, and each insert
                // adds one row.
                insertCursor.Insert(rowBuffer);
            }

            // Flush makes sure buffered inserts reach the table before the cursor is disposed.
            insertCursor.Flush();
        }
    }
}
