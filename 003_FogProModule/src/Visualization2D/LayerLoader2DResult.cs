using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Lädt ein 2D-Ergebnis: je Ausgabezeitschritt einen Layer für den Wasserstand und einen für
    /// die Fließgeschwindigkeit, jeweils auf den Zeitraum des Zeitschritts beschränkt.
    /// </summary>
    class LayerLoader2DResult : LayerLoader
    {
        const string lyrFileWaterLevel = "2D-Ergebnis_Wasserstand.lyrx";
        const string lyrFileVelocity = "2D-Ergebnis_Fliessgeschwindigkeit.lyrx";

        /// <summary>
        /// Each result folder holds Result2D.gdb with the result feature class and one table row
        /// per output time step.
        /// </summary>
        const string resultGeodatabaseName = "Result2D.gdb";
        const string resultFeatureClassName = "Topo";
        const string timestepTableName = nameof(Layer_AusgabeZeitschritt);

        /// <summary>
        /// One output time step: its time window and the columns of the result feature class that
        /// hold its values. Read from the table of the same name, one row per step, by column name.
        /// </summary>
        public class Layer_AusgabeZeitschritt
        {
            public DateTime Zeitpunkt { get; set; }
            public DateTime ZeitpunktEnde { get; set; }
            public string DisplayNameWaterLevel { get; set; }
            public string ColumnNameWaterLevel { get; set; }
            public string DisplayNameVelocity { get; set; }
            public string ColumnNameVelocity { get; set; }
            public string ColumnNameVelocityDirection { get; set; }
        }

        /// <summary>
        /// Fragt den Nutzer nach dem 2D-Ergebnis und fügt seine Layer zur Karte hinzu.
        /// </summary>
        public async Task Load2DResult()
        {
            // A null result means the dialog was cancelled, so nothing is loaded.
            Item2D result = await GetModelFromDialog(Item2DType.Result);
            if (result == null)
                return;

            await Load2DResult(result);
        }

        /// <summary>
        /// Lädt das übergebene 2D-Ergebnis und fügt seine Layer zur Karte hinzu.
        /// </summary>
        public async Task Load2DResult(Item2D result)
        {
            await QueuedTask.Run(() =>
            {
                DoLoad2DResult(result);
            }, TaskCreationOptions.None);
        }

        private void DoLoad2DResult(Item2D result)
        {
            var geodatabasePath = Path.Combine(result.FullPath, resultGeodatabaseName);
            var timesteps = ReadTimesteps(geodatabasePath);
            var featureClassUri = new Uri(Path.Combine(geodatabasePath, resultFeatureClassName));

            var resultsLayer = GetOrCreateGroupLayer(Resources.Layer2DErgebnisse, MapMemberPosition.AddToTop);
            var resultLayer = GetOrCreateGroupLayer(result.Name, MapMemberPosition.AddToTop, resultsLayer);
            var timestepsLayer = GetOrCreateGroupLayer(Resources.LayerGroupAusgabeZeitschritte, MapMemberPosition.AddToTop, resultLayer);

            LoadTimesteps(timesteps, featureClassUri, GetOrCreateGroupLayer(Resources.LayerGroupAusgabezeitschritteWasserstand, MapMemberPosition.AddToBottom, timestepsLayer),
                lyrFileWaterLevel, new WaterlevelLayerInfoExtractor());
            LoadTimesteps(timesteps, featureClassUri, GetOrCreateGroupLayer(Resources.LayerGroupAusgabezeitschritteFliessgeschwindigkeit, MapMemberPosition.AddToBottom, timestepsLayer),
                lyrFileVelocity, new VelocityLayerInfoExtractor());
        }

        private void LoadTimesteps(List<Layer_AusgabeZeitschritt> timesteps, Uri featureClassUri, GroupLayer groupLayer, string lyrFile, LayerInfoExtractor extractor)
        {
            var renderer = ReadRenderer(lyrFile) as CIMClassBreaksRenderer;
            var loader = new LayerLoaderResultTimestep(groupLayer, featureClassUri, renderer, extractor);
            foreach (var timestep in timesteps)
                loader.LoadLayer(timestep);
        }

        private List<Layer_AusgabeZeitschritt> ReadTimesteps(string geodatabasePath)
        {
            var timesteps = new List<Layer_AusgabeZeitschritt>();
            using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(geodatabasePath))))
            using (Table table = geodatabase.OpenDataset<Table>(timestepTableName))
            using (RowCursor cursor = table.Search())
            {
                while (cursor.MoveNext())
                {
                    using Row row = cursor.Current;
                    timesteps.Add(new Layer_AusgabeZeitschritt
                    {
                        Zeitpunkt = Convert.ToDateTime(row[nameof(Layer_AusgabeZeitschritt.Zeitpunkt)]),
                        ZeitpunktEnde = Convert.ToDateTime(row[nameof(Layer_AusgabeZeitschritt.ZeitpunktEnde)]),
                        DisplayNameWaterLevel = GetText(row, nameof(Layer_AusgabeZeitschritt.DisplayNameWaterLevel)),
                        ColumnNameWaterLevel = GetText(row, nameof(Layer_AusgabeZeitschritt.ColumnNameWaterLevel)),
                        DisplayNameVelocity = GetText(row, nameof(Layer_AusgabeZeitschritt.DisplayNameVelocity)),
                        ColumnNameVelocity = GetText(row, nameof(Layer_AusgabeZeitschritt.ColumnNameVelocity)),
                        ColumnNameVelocityDirection = GetText(row, nameof(Layer_AusgabeZeitschritt.ColumnNameVelocityDirection))
                    });
                }
            }

            timesteps.Sort((a, b) => a.Zeitpunkt.CompareTo(b.Zeitpunkt));
            return timesteps;
        }

        private static string GetText(Row row, string fieldName)
        {
            var value = row[fieldName];
            return value == null || value is DBNull ? null : Convert.ToString(value);
        }
    }
}
