/*
 * Assigns to each polygonal single area (Flaeche) the 2D soil class that covers the largest part
 * of it. ExecuteAsync opens a scratch geodatabase, exports the polygonal areas there and overlays
 * them with the supplied soil-class features. DetermineEinzelflaecheMitGroesstemAnteil then sums
 * the overlay piece areas per Flaeche id and soil attribute value into _bodenklasseByFlaecheId.
 * SetBodenklassen maps the winning values through the user's assignments to existing or newly
 * created Bodenklasse2DDO objects and counts both outcomes. Dispose releases the scratch feature
 * classes and geodatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Proxies;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools
{
    internal class Bodenklassen2DVererbenTool : IDisposable
    {
        #region Members

        protected readonly FogProProject _project;
        protected string _scratchWorkspacePath;
        protected Geodatabase _scratchWorkspace;
        protected readonly Geodatabase _geodatabase;

        /// <summary>
        /// Supplied by the caller and overlaid as is; Dispose leaves it open, so releasing it stays
        /// with the caller.
        /// </summary>
        private readonly FeatureClass _featureClassBodenklassen;
        /// <summary>
        /// Scratch copy of the polygonal rows of the Flaeche table, set during the overlay step and
        /// disposed in Dispose.
        /// </summary>
        private FeatureClass _featureClassEinzelflaechen;
        private readonly string _selectedBodenklassenAttribut;
        private readonly IEnumerable<Bodenklassen2DVererbenViewModel.AttributBodenklassenAssignment> _zuordnungen;
        /// <summary>
        /// Overlay output in the scratch workspace; each row carries the Flaeche Id and the soil
        /// attribute, and its polygon area is what gets weighed.
        /// </summary>
        private FeatureClass _resultFeatureClass;

        private string _nameEinzelflaecheFeatureClass = "Flaeche";
        private string _nameResultFeatureClass = "Ergebnis_Bodenklassen2DVererben";
        #endregion
        #region Properties

        protected string OperationName => Properties.Resources.Werkzeug2DBodenklassen_Title;

        /// <summary>
        /// Counts Flaechen that received a class, whether existing or newly created.
        /// </summary>
        public int NumBodenklassenZugewiesen { get; private set; }

        /// <summary>
        /// Counts only newly created classes; later Flaechen with the same attribute value reuse
        /// the cached class and do not add to this count.
        /// </summary>
        public int NumBodenklassenErzeugt { get; private set; }
        #endregion

        public Bodenklassen2DVererbenTool(
            FogProProject project,
            FeatureClass bodenklassenFeatures,
            string selectedBodenklassenAttribut,
            IEnumerable<Bodenklassen2DVererbenViewModel.AttributBodenklassenAssignment> zuordnungen)
        {
            _project = project;
            _geodatabase = project.EsriGeodatabase;
            _featureClassBodenklassen = bodenklassenFeatures;
            _zuordnungen = zuordnungen;
            _selectedBodenklassenAttribut = selectedBodenklassenAttribut;
        }

        /// <summary>
        /// Progress is split 4 to 1 between overlay and writing, and
        /// DetermineEinzelflaecheMitGroesstemAnteil runs between them without its own share. The
        /// steps must keep this order because each reads what the previous one filled in.
        /// </summary>
        public async Task ExecuteAsync()
        {
            using var mainProgressor = new RootProgressor(OperationName, false);

            mainProgressor.PrepareWeightedTaskSharing(4, 1);

            await InitScratchWorkspace();

            await Proxies.QueuedTaskProxy.Run(async () =>
            {
                await IntersectBodenklassenEinzelflaechen(mainProgressor.GetNextChild());
                DetermineEinzelflaecheMitGroesstemAnteil();
                await SetBodenklassen(mainProgressor.GetNextChild());
                await DeleteScratchWorkspace();
            }, mainProgressor);
        }

        /// <summary>
        /// Existing and newly created classes keyed by Name, filled at the start of
        /// SetBodenklassen; two existing classes with the same Name make Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, Bodenklasse2DDO> _bodenklassen
            = new Dictionary<string, Bodenklasse2DDO>();

        /// <summary>
        /// flaecheId: bodenklasse
        /// </summary>
        private readonly Dictionary<int, string> _bodenklasseByFlaecheId
            = new Dictionary<int, string>();

        #region Scratch Gdb
        private async Task InitScratchWorkspace()
        {
            // InitWorkspace
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
            await QueuedTask.Run(() =>
            {
                _scratchWorkspace = new Geodatabase(
                    new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
            });
        }

        private async Task DeleteScratchWorkspace()
        {
            await ScratchWorkspaceManager.DeleteScratchGDB(_scratchWorkspacePath);
        }
        #endregion Scratch Gdb
        #region IntersectGeoprocessing
        /// <summary>
        /// INTERSECT
        /// </summary>
        /// <returns></returns>
        private async Task IntersectBodenklassenEinzelflaechen(IFogProProgressor progressor)
        {
            using var allAreasFeatureClass = _geodatabase.OpenDataset<FeatureClass>(_nameEinzelflaecheFeatureClass);
            // The export of the polygonal areas gets weight 1 and the overlay weight 2 within this
            // step's progress.
            progressor.PrepareWeightedTaskSharing(1, 2);
            _featureClassEinzelflaechen = await GetFilteredFeatureClassAsync(allAreasFeatureClass, progressor.GetNextChild(), "IstPolygonalflaeche = 1");

            _resultFeatureClass = await Common.GeoprocessingMethods.AnalysisOverlay.GetIntersectionAsync
                (_featureClassEinzelflaechen, _featureClassBodenklassen, _scratchWorkspace, _nameResultFeatureClass,
                    true, progressor.GetNextChild());
        }

        private async Task<FeatureClass> GetFilteredFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p, string whereClause)
        {
            var tableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await Common.GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, tableName, whereClause, p);
        }

        /// <summary>
        /// Sums the polygon area of every overlay row per Flaeche Id and soil attribute value and
        /// keeps, per Flaeche, the value with the largest sum. Example: pieces of Flaeche 7 with
        /// values A 120, B 80 and A 30 give A 150 and B 80, so Flaeche 7 maps to A.
        /// </summary>
        private void DetermineEinzelflaecheMitGroesstemAnteil()
        {
            using var flaechenCursor = _resultFeatureClass.Search();
            // check name
            var bodenklassenAttribut = GetBodenklassenAttribut();

            // statistics for every flaeche
            var flaechenStats = new Dictionary<int, BodenklasseFlaeche>();
            while (flaechenCursor.MoveNext())
            {
                var flaecheId = (int)flaechenCursor.Current["Id"];
                var bodenklasse = flaechenCursor.Current[bodenklassenAttribut].ToString();

                BodenklasseFlaeche stat = null;
                if (!flaechenStats.ContainsKey(flaecheId))
                {
                    stat = new BodenklasseFlaeche();
                    flaechenStats.Add(flaecheId, stat);
                }
                else
                {
                    stat = flaechenStats[flaecheId];
                }

                var area = ((ArcGIS.Core.Geometry.Polygon)((Feature)flaechenCursor.Current).GetShape()).Area;
                stat.AddArea(bodenklasse, area);
            }

            foreach (var kvp in flaechenStats)
            {
                _bodenklasseByFlaecheId.Add(kvp.Key, kvp.Value.BodenklasseMax);
            }
        }

        /// <summary>
        /// Area totals per soil attribute value for one Flaeche; BodenklasseMax is read only for
        /// Flaechen that received at least one AddArea call.
        /// </summary>
        private class BodenklasseFlaeche
        {
            private Dictionary<string, double> _areaByBodenklasse = new Dictionary<string, double>();

            public string BodenklasseMax => _areaByBodenklasse.MaxBy(a => a.Value).Key;

            public void AddArea(string bodenklasse, double area)
            {
                if (!_areaByBodenklasse.ContainsKey(bodenklasse))
                    _areaByBodenklasse.Add(bodenklasse, area);
                else
                    _areaByBodenklasse[bodenklasse] += area;
            }
        }

        #endregion
        #region SetBodenklassen

        /// <summary>
        /// If the Flaeche class already has a field of the selected name, the code expects the
        /// overlay output to carry the soil field with _1 appended, so a clash on Typ is read as
        /// Typ_1.
        /// </summary>
        private string GetBodenklassenAttribut()
        {
            using var einzelflaechenFcDef = _featureClassEinzelflaechen.GetDefinition();
            if (einzelflaechenFcDef.GetFields().Any(f => f.Name == _selectedBodenklassenAttribut))
                return _selectedBodenklassenAttribut + "_1";
            return _selectedBodenklassenAttribut;
        }
        /// <summary>
        /// Only Flaechen whose winning value has an assignment with an operation other than None
        /// are changed, and the first assignment with a matching AttributeValue wins. In the
        /// non-create case the recommendation's Content must name an existing class, because the
        /// dictionary indexer throws KeyNotFoundException for unknown keys.
        /// </summary>
        private async Task SetBodenklassen(IFogProProgressor progressor)
        {
            using var suspender = new FogProCustomActionSuspend();

            // All Extran changes below are enclosed by BeforeExtranOperation and
            // AfterExtranOperation.
            await _project.BeforeExtranOperation();

            foreach (var bk in _project.ExtranSystem.GetEnum<Bodenklasse2DDO>())
            {
                _bodenklassen.Add(bk.Name, bk);
            }

            foreach (var kvp in _bodenklasseByFlaecheId)
            {
                var zuordnung = _zuordnungen.FirstOrDefault(z => z.AttributeValue == kvp.Value);
                if (zuordnung != null)
                {
                    var zuordnungAusEmpfehlung = zuordnung.SelectedBodenklasse;
                    if (zuordnungAusEmpfehlung != null
                        && zuordnungAusEmpfehlung.OpType != Bodenklassen2DVererbenViewModel.EBodenklassenVererbenExtranOp.None)
                    {
                        // Ids with no FlaecheDO in the Extran system are skipped and not counted.
                        if (_project.ExtranSystem.GetById<FlaecheDO>(kvp.Key) is FlaecheDO flaeche)
                        {
                            if (zuordnungAusEmpfehlung.OpType == Bodenklassen2DVererbenViewModel.EBodenklassenVererbenExtranOp.CreateBodenklasse)
                                flaeche.Bodenklasse2DRef = CreateBodenklasse(zuordnung.AttributeValue);
                            else
                                flaeche.Bodenklasse2DRef = _bodenklassen[zuordnungAusEmpfehlung.Content];

                            NumBodenklassenZugewiesen++;
                        }
                    }
                }
            }

            await _project.AfterExtranOperation(Properties.Resources.Werkzeug2DBodenklassen_Title, progressor);
        }

        /// <summary>
        /// Returns the cached class for name when one exists, so each attribute value creates at
        /// most one class; a new class starts with a Manning-Strickler coefficient of 0.0.
        /// </summary>
        private Bodenklasse2DDO CreateBodenklasse(string name)
        {
            if (_bodenklassen.ContainsKey(name))
            {
                return _bodenklassen[name];
            }
            var bodenklasse = _project.ExtranSystem.CreateEntity<Bodenklasse2DDO>();
            bodenklasse.Name = name;
            bodenklasse.ManningStricklerBeiwert = 0.0;

            _bodenklassen.Add(name, bodenklasse);
            NumBodenklassenErzeugt++;
            return bodenklasse;
        }
        #endregion

        /// <summary>
        /// Release file locks
        /// </summary>
        public void Dispose()
        {
            // The null-conditional calls let Dispose run even when ExecuteAsync never ran or
            // stopped before these classes were opened.
            _featureClassEinzelflaechen?.Dispose();
            _resultFeatureClass?.Dispose();
            _scratchWorkspace?.Dispose();
        }
    }
}
