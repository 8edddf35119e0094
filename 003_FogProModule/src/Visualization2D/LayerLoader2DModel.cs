/*
 * Loads a 2D model's Topo feature class from its Model2D.gdb into a group layer for 2D models. It
 * applies standard symbology and stretches the class-breaks renderer over the model's actual Z
 * range. One Load2DModel asks the user for a model and the other takes one directly; both run
 * DoLoad2DModel on the queued thread. DoLoad2DModel creates the layer, applies symbology, fits the
 * breaks, ensures a projection and a spatial index, and then makes the layer visible.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Diese Klasse bildet die Struktur der 2D-Modelle im ArcGIS-Projektbaum nach.
    /// </summary>
	class LayerLoader2DModel : LayerLoader
    {
        const string lyrFile = "2D-Modell_Standard.lyrx";

        /// <summary>
        /// Fragt den Nutzer nach dem 2D-Modell im Dateisystem und fügt den Layer zur Karte hinzu.
        /// </summary>
        public async Task Load2DModel()
        {
            Item2D model = await GetModelFromDialog(Item2DType.Model);
            // A null model means no model was chosen, so nothing is loaded.
            if (model == null)
                return;

            await QueuedTask.Run(async () =>
            {
                await DoLoad2DModel(model);
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Läd die übergebene 2D-Modell als Feature-Layer und fügt ihn zur Karte hinzu.
        /// </summary>
        public async Task Load2DModel(Item2D model)
        {
            await QueuedTask.Run(async () =>
            {
                await DoLoad2DModel(model);
            }, TaskCreationOptions.None);
        }

        private async Task DoLoad2DModel(Item2D model)
        {

            var layer = CreateLayer(model);
            // Must run before AdaptMinMax, which casts the renderer to CIMClassBreaksRenderer and
            // expects the breaks from this layer file.
            this.AdaptSymbology(layer, lyrFile, false);
            AdaptMinMax(layer, model);
            await this.DefineProjectionIfNotExists(layer, model);
            await this.AddSpatialIndex(layer);
            layer.SetVisibility(true);
        }

        private FeatureLayer CreateLayer(Item2D model)
        {

            var modelLayer = GetOrCreateGroupLayer(Resources.LayerName2DModelle, MapMemberPosition.AddToTop);

            return this.LoadFeatureLayerForModelIntoGroupLayer(GetUri(model), model.Name, modelLayer, false);
        }

        private Uri GetUri(Item2D model)
        {
            // Each model folder holds its own Model2D.gdb; the layer points at its Topo feature
            // class.
            return new Uri(System.IO.Path.Combine(model.FullPath, "Model2D.gdb", "Topo"));
        }


        private void AdaptMinMax(FeatureLayer layer, Item2D model)
        {
            double min, max;
            GetMinMax(model, out min, out max);
            var valueRange = (max - min);

            // The number of breaks comes from the layer file; only their bounds and labels are
            // replaced.
            var renderer = (CIMClassBreaksRenderer)layer.GetRenderer();
            renderer.ClassificationMethod = ClassificationMethod.Quantile;
            renderer.MinimumBreak = min;

            int breakCount = renderer.Breaks.Count();
            // Equal-width classes: with min 100, max 112.5 and 4 breaks, classSize is 3.125,
            // giving bounds 103.125, 106.25, 109.375 and 112.5.
            double classSize = valueRange / breakCount;

            double newMin = min;
            for (int i = 0; i < breakCount; i++)
            {
                // Setzen der maximalen Grenze. Die letzte Grenze kriegt den Wert aus max, damit es beim Runden nicht  zu Rundungsfehlern kommt.
                var brk = renderer.Breaks[i];
                // Bounds are rounded to three decimals, while the last bound takes max unrounded
                // so the top class always reaches the largest Z.
                brk.UpperBound = (i < (breakCount - 1)) ? Math.Round(min + (i + 1) * classSize, 3) : max;
                // Each label spans from the previous upper bound, or min for the first break, to
                // this one, e.g. "100 - 103.125".
                brk.Label = $"{newMin} - {brk.UpperBound}";


                // Die nächste minimale Grenze ist gleich die aktuelle maximale Grenze.
                newMin = brk.UpperBound;
            }

            layer.SetRenderer(renderer);
        }

        private void GetMinMax(Item2D model, out double min, out double max)
        {
            var geodatabasePath = new FileGeodatabaseConnectionPath(new Uri(System.IO.Path.Combine(model.FullPath, "Model2D.gdb")));

            using (Geodatabase geodatabase = new Geodatabase(geodatabasePath))
            using (FeatureClass featureClass = geodatabase.OpenDataset<FeatureClass>("Topo"))
            {
                // The start values make the first feature set both min and max; with no features,
                // min stays double.MaxValue and max stays double.MinValue.
                min = double.MaxValue;
                max = double.MinValue;
                using (var cursor = featureClass.Search())
                {
                    while (cursor.MoveNext())
                    {
                        // Reads the Z attribute of every Topo feature, so the range covers the
                        // whole model.
                        double val = Convert.ToDouble(cursor.Current["Z"]);
                        min = Math.Min(min, val);
                        max = Math.Max(max, val);
                    }
                }
            }
        }
    }
}
