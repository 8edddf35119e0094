/*
 * Loads the checked 1D result layers from the project's Ergebnis.gdb into the map and removes them
 * again. Layers go into a main results group layer and, inside it, a sub-group named after the
 * result prefix. LoadResult runs LoadResultInternal on ArcGIS Pro's queued worker thread. For each
 * checked item, LoadResultInternal picks a layer file, a display name and a feature class, and
 * CreateLayer builds the group layers and loads the class. Each loaded layer then gets a
 * projection, a spatial index and row-edit subscriptions whose handler cancels the edit.
 * DeleteResult undoes this by removing the prefix sub-group, and then the main group if it is
 * empty.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.ResultManager.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Lädt eine 1D-Ergebnisauswertung.
    /// </summary>
    class LayerLoader1DResult : LayerLoader
    {
        /// <summary>
        /// Layer file names handed to AdaptSymbology by CreateLayer; each one is used by exactly
        /// one case in LoadResultInternal.
        /// </summary>
        const string lyrFileMaxWasserstandUnterGelaende = "MaxWasserstandUnterGelaende.lyrx";
        const string lyrFileMaxUeberstauvolumen = "MaxUeberstauvolumen.lyrx";
        const string lyrFileEinstauUeberstau = "Einstau_Ueberstau.lyrx";
        const string lyrFileQmaxQvoll = "Qmax_Qvoll.lyrx";
        const string lyrFileAuslastungsgradUnten = "AuslastungsgradUnten.lyrx";
        const string lyrFileAuslastungsgradOben = "AuslastungsgradOben.lyrx";
        const string lyrFileMaxWasserstandUnterGelaendeOben = "MaxWasserstandUnterGelaendeOben.lyrx";
        const string lyrFileMaxWasserstandUnterGelaendeUnten = "MaxWasserstandUnterGelaendeUnten.lyrx";
        const string lyrFileAbflussAn2DModellDirektUeberSchacht = "AbflussAn2DModellDirektUeberSchacht.lyrx";
        const string lyrFileAbflussAn2DModellDirektUeberStrassenablauf = "AbflussAn2DModellDirektUeberStrassenablauf.lyrx";
        const string lyrFileZuflussVon2DModellDirektUeberSchacht = "ZuflussVon2DModellDirektUeberSchacht.lyrx";
        const string lyrFileZuflussVon2DModellDirektUeberStrassenablauf = "ZuflussVon2DModellDirektUeberStrassenablauf.lyrx";

        /// <summary>
        /// Name of the top-level group layer; DeleteResult finds the group by this name, so it must
        /// stay the same name that CreateLayer uses when creating it.
        /// </summary>
        private string mainLayerName = Resources.LayerErgebnisse;
        private FogProProject _project;
        /// <summary>
        /// Serves two roles: it prefixes the feature class names in Ergebnis.gdb, and it names the
        /// sub-group layer that holds this result's layers.
        /// </summary>
        private string _resultDbFeatureClassNamePrefix;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="project">Das aktuelle Projekt.</param>
        /// <param name="resultDbFeatureClassNamePrefix">Der Prefix für die Featureklassen in dem ausgewertetem Ergebnis.</param>
        public LayerLoader1DResult(FogProProject project, string resultDbFeatureClassNamePrefix)
        {
            _project = project;
            _resultDbFeatureClassNamePrefix = resultDbFeatureClassNamePrefix;
        }

        public async Task LoadResult(List<LayerItem> layers)
        {
            // Map, layer and geodatabase operations run on ArcGIS Pro's queued thread, so all
            // loading is done inside QueuedTask.Run.
            await QueuedTask.Run(async () =>
            {
                await LoadResultInternal(layers);
            }, TaskCreationOptions.None);
        }

        public async Task DeleteResult()
        {
            await QueuedTask.Run(() =>
            {
                // Only the first map of the current project is searched.
                var currentMap = ProjectRepository.Instance.CurrentProject.ArcGISProProject.GetMaps()[0].GetMap();
                var layerErgebnis = currentMap.Layers.OfType<GroupLayer>().FirstOrDefault(lay => lay.Name == mainLayerName);

                // Without the main group nothing of this result is in the map, so there is nothing
                // to remove.
                if (layerErgebnis == null)
                    return;

                // Only the sub-group for this prefix is removed, so results loaded under other
                // prefixes stay in the same main group.
                var resultDbGroupLayer = layerErgebnis.Layers.OfType<GroupLayer>().FirstOrDefault(lay => lay.Name == _resultDbFeatureClassNamePrefix);
                TryRemoveLayer(layerErgebnis, resultDbGroupLayer);

                // The main group is removed only after its last result sub-group is gone.
                if (layerErgebnis.Layers.Count == 0)
                    TryRemoveLayer(currentMap, layerErgebnis);

            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Checks CanRemoveLayer first, so a layer the container refuses to remove is skipped
        /// instead of removed.
        /// </summary>
        private void TryRemoveLayer(ILayerContainerEdit parentLayer, Layer layer)
        {
            if (parentLayer.CanRemoveLayer(layer))
                parentLayer.RemoveLayer(layer);
        }
        private async Task LoadResultInternal(List<LayerItem> layers)
        {
            FeatureLayer layer = null;

            // Only items the user checked are loaded, in list order.
            foreach (var item in layers.Where(lay => lay.IsChecked))
            {
                // Each case chooses a layer file, a resource display name and a feature class
                // formed from the prefix plus "_Schacht", "_Haltung" or "_StrAbla"; e.g. prefix
                // "Run1" with QmaxQvoll loads "Run1_Haltung".
                switch (item.Type)
                {
                    case ResultLayerType.MaxWasserstandUnterGelaende:
                        layer = await CreateLayer(lyrFileMaxWasserstandUnterGelaende, Resources.MaxWasserstandUnterGelaende, _resultDbFeatureClassNamePrefix + "_Schacht");
                        break;
                    case ResultLayerType.MaxUeberstauvolumen:
                        layer = await CreateLayer(lyrFileMaxUeberstauvolumen, Resources.MaxUeberstauvolumen, _resultDbFeatureClassNamePrefix + "_Schacht");
                        break;
                    case ResultLayerType.EinstauUeberstau:
                        layer = await CreateLayer(lyrFileEinstauUeberstau, Resources.EinstauUeberstau, _resultDbFeatureClassNamePrefix + "_Schacht");
                        break;
                    case ResultLayerType.QmaxQvoll:
                        layer = await CreateLayer(lyrFileQmaxQvoll, Resources.QmaxQvoll, _resultDbFeatureClassNamePrefix + "_Haltung");
                        break;
                    case ResultLayerType.AuslastungUnten:
                        layer = await CreateLayer(lyrFileAuslastungsgradUnten, Resources.AuslastungUnten, _resultDbFeatureClassNamePrefix + "_Haltung");
                        break;
                    case ResultLayerType.AuslastungOben:
                        layer = await this.CreateLayer(lyrFileAuslastungsgradOben, Resources.Auslastung_oben, _resultDbFeatureClassNamePrefix + "_Haltung");
                        break;
                    case ResultLayerType.MaxWasserstandUnterGelaendeOben:
                        layer = await this.CreateLayer(lyrFileMaxWasserstandUnterGelaendeOben, Resources.MaxWasserstandUnterGelaendeOben, _resultDbFeatureClassNamePrefix + "_Haltung");
                        break;
                    case ResultLayerType.MaxWasserstandUnterGelaendeUnten:
                        layer = await CreateLayer(lyrFileMaxWasserstandUnterGelaendeUnten, Resources.MaxWasserstandUnterGelaendeUnten, _resultDbFeatureClassNamePrefix + "_Haltung");
                        break;
                    case ResultLayerType.AbflussAn2DDirektUeberSchacht:
                        layer = await CreateLayer(lyrFileAbflussAn2DModellDirektUeberSchacht, Resources.AbflussAn2DDirektUeberSchacht, _resultDbFeatureClassNamePrefix + "_Schacht");
                        break;
                    case ResultLayerType.AbflussAn2DDirektUeberStrassenablauf:
                        layer = await CreateLayer(lyrFileAbflussAn2DModellDirektUeberStrassenablauf, Resources.AbflussAn2DDirektUeberStrassenablauf, _resultDbFeatureClassNamePrefix + "_StrAbla");
                        break;
                    case ResultLayerType.ZuflussVon2DDirektUeberSchacht:
                        layer = await CreateLayer(lyrFileZuflussVon2DModellDirektUeberSchacht, Resources.ZuflussVon2DDirektUeberSchacht, _resultDbFeatureClassNamePrefix + "_Schacht");
                        break;
                    case ResultLayerType.ZuflussVon2DDirektUeberStrassenablauf:
                        layer = await CreateLayer(lyrFileZuflussVon2DModellDirektUeberStrassenablauf, Resources.Zuflussvon2DDirektUeberStrassenablauf, _resultDbFeatureClassNamePrefix + "_StrAbla");
                        break;
                }

                if (layer != null)
                {
                    // Uses the project's spatial reference when the feature class has no
                    // projection defined.
                    await DefineProjectionIfNotExists(layer, _project.SpatialReference);
                    await AddSpatialIndex(layer);
                    // All three row events of the layer's table go to OnRowChanged, so deleting,
                    // creating and changing rows are all caught.
                    RowDeletedEvent.Subscribe(OnRowChanged, layer.GetTable());
                    RowCreatedEvent.Subscribe(OnRowChanged, layer.GetTable());
                    RowChangedEvent.Subscribe(OnRowChanged, layer.GetTable());
                }
            }
        }

        /// <summary>
        /// Eventhandler für das Bearbeiten der 1d-Ergebnislayer.
        /// </summary>
        private void OnRowChanged(RowChangedEventArgs args)
        {
            // Cancelling the edit keeps the result rows as the calculation wrote them.
            args.CancelEdit();
        }

        private async Task<FeatureLayer> CreateLayer(string lyrxFileName, string layerDescription, string featureClassName)
        {
            // The main results group sits at the top of the map, and the prefix sub-group is
            // placed inside it.
            var layerErgebnis = GetOrCreateGroupLayer(mainLayerName, MapMemberPosition.AddToTop);
            var layerResultDb = GetOrCreateGroupLayer(_resultDbFeatureClassNamePrefix, MapMemberPosition.AddToTop, layerErgebnis);

            // Builds <ProjectDirectory>\Ergebnis.gdb\<featureClassName>; the feature class is
            // addressed as a path segment inside the file geodatabase.
            Uri link = new Uri(System.IO.Path.Combine(_project.ProjectDirectory,  "Ergebnis.gdb", featureClassName));

            var layer = LoadFeatureLayerForModelIntoGroupLayer(link, layerDescription, layerResultDb, false);
            // The symbology comes from the given layer file and is applied after the layer is
            // loaded.
            AdaptSymbology(layer, lyrxFileName, false);
            return layer;
        }
    }
}
