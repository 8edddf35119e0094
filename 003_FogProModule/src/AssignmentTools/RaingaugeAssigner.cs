/*
 * Assigns rain gauges to FlaecheDO areas by Thiessen polygons. ExecuteAsync runs only after the
 * dialog is confirmed and the model has at least one area and one gauge. It then wraps the
 * UeberregnungWorker between the project's before and after Extran hooks, running the worker on
 * the QueuedTask thread over an extent that encloses all areas and gauges. If requested, the
 * resulting polygons are written to a scratch feature class and shown as a map layer. Finally the
 * worker's message is displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DotSpatial.Data;
using FogProModule.AssignmentTools.UI.ViewModels;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Visualization2D;
using FogProModule.Project.UI.Views;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core.Assistenten;
using NetTopologySuite.Geometries;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.AssignmentTools
{
    internal class RaingaugeAssigner
    {
        private readonly FogProProject _project;

        public RaingaugeAssigner(FogProProject project)
        {
            _project = project;
        }

        public async Task ExecuteAsync()
        {
            var vm = new RaingaugeAssignmentViewModel();
            new RaingaugeAssignmentView(vm).ShowDialog();

            // Any DialogResult other than true, such as a cancelled or closed dialog, ends the run
            // before anything is changed.
            if (vm.DialogResult != true) return;

            if (!ValidateExecution()) return;

            // The worker runs between BeforeExtranOperation and AfterExtranOperation, so the
            // project hooks surround every change it makes to the ExtranSystem.
            await _project.BeforeExtranOperation();

            Evdania.HE_Editor.Core.Assistenten.Ueberregnung.UeberregnungResult result = null;

           await QueuedTask.Run(() => { result = InternalExecute(); });

            await _project.AfterExtranOperation(Resources.RegenschreiberZuordnen, new DummyProgressor());

            // Polygons are drawn only when the user asked for them, the worker succeeded, and at
            // least one polygon came back.
            if (vm.ShowThiessenPolygons && result.Success && result.ListPolygons.Any()) 
                await ShowThiessenPolygons(result.ListPolygons); 

            // The worker's message is shown whether or not it succeeded; only the caption switches
            // between the notice and error resources.
            MessageBox.Show(result.Message, result.Success ? Resources.Meldung : Resources.Fehler);
        }


        /// <summary>
        /// Areas are checked first, so a model with neither areas nor gauges reports only the
        /// missing areas.
        /// </summary>
        private bool ValidateExecution()
        {
            var listFlaechen = _project.ExtranSystem.GetList<FlaecheDO>();
            var listRegenschreiber = _project.ExtranSystem.GetList<RegenschreiberDO>();

            if (!listFlaechen.Any())
            {
                MessageBox.Show(Resources.KeineFlaechenGefunden, Resources.RegenschreiberZuordnen);
                return false;
            }
            if (!listRegenschreiber.Any())
            {
                MessageBox.Show(Resources.KeineRegenschreiberGefunden, Resources.RegenschreiberZuordnen);
                return false;
            }

            return true;
        }

        private Evdania.HE_Editor.Core.Assistenten.Ueberregnung.UeberregnungResult InternalExecute()
        {
            var worker = new UeberregnungWorker(_project.ExtranSystem) { Extent = GetExtent() };

            return worker.DoZuordnungThiessen();
        }

        /// <summary>
        /// Builds the bounding box of every area geometry and every gauge that has both
        /// coordinates, and the result is set as the worker's Extent. For example, one area
        /// spanning X 10..20 and Y 5..8 plus a gauge at (25, 3) gives MinX 10, MinY 3, MaxX 25,
        /// MaxY 8.
        /// </summary>
        private Extent GetExtent()
        {
            var listFlaechen = _project.ExtranSystem.GetList<FlaecheDO>();
            var listRegenschreiber = _project.ExtranSystem.GetList<RegenschreiberDO>();

            // The box starts inverted, with its minimums at double.MaxValue and its maximums at
            // double.MinValue, so the first point seen replaces every bound. If no area has a
            // geometry and no gauge has both coordinates, these inverted values are returned
            // unchanged.
            var extent = new Extent(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);

            foreach (var flaeche in listFlaechen.Where(f => f.Geometry != null))
            {
                var maxX = flaeche.Geometry.GetOrdinates(Ordinate.X).Max();
                var minX = flaeche.Geometry.GetOrdinates(Ordinate.X).Min();
                var maxY = flaeche.Geometry.GetOrdinates(Ordinate.Y).Max();
                var minY = flaeche.Geometry.GetOrdinates(Ordinate.Y).Min();

                if (minX < extent.MinX) extent.MinX = minX;
                if (minY < extent.MinY) extent.MinY = minY;
                if (maxX > extent.MaxX) extent.MaxX = maxX;
                if (maxY > extent.MaxY) extent.MaxY = maxY;
            }

            foreach (var schreiber in listRegenschreiber)
            {
                var x = schreiber.XKoordinate;
                var y = schreiber.YKoordinate;

                // A gauge missing either coordinate is skipped and does not affect the extent.
                if (x == null || y == null) continue;

                if (x < extent.MinX) extent.MinX = x.Value;
                if (y < extent.MinY) extent.MinY = y.Value;
                if (x > extent.MaxX) extent.MaxX = x.Value;
                if (y > extent.MaxY) extent.MaxY = y.Value;
            }


            return extent;
        }

        /// <summary>
        /// All geodatabase work runs in one QueuedTask. The feature class is disposed when that
        /// block ends, after the layer has been loaded from its path.
        /// </summary>
        private async Task ShowThiessenPolygons(List<KeyValuePair<string, MultiPolygon>> lstPoly)
        {
            var gdbPath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();

            await QueuedTask.Run(() =>
            {
                using var fc = CreateFeatureClass(gdbPath);
                WriteToFeatureClass(fc, lstPoly);
                LoadFeatureLayer(fc.GetPath());
            });
        }

        /// <summary>
        /// Creates a feature class named Thiessen in the given geodatabase. It has a nullable
        /// 30-character Name field and a polygon shape without Z or M in the project's spatial
        /// reference. The class is then reopened by name.
        /// </summary>
        private FeatureClass CreateFeatureClass(string gdbPath)
        {
            using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbPath)));
            var name = "Thiessen";

            var fieldDescriptions = new List<FieldDescription>
            {
                new("Name", FieldType.String) { IsNullable = true, Length = 30 }
            };

            var shapeDescription = new ShapeDescription(GeometryType.Polygon, _project.SpatialReference)
            {
                HasZ = false,
                HasM = false
            };

            var fcDescription = new FeatureClassDescription(name, fieldDescriptions, shapeDescription);

            var schemaBuilder = new SchemaBuilder(gdb);
            schemaBuilder.Create(fcDescription);
            // Build reports failure through its return value; this check turns that into an
            // exception naming the table.
            if (!schemaBuilder.Build())
                throw new Exception(string.Format(Resources.FehlerBeimErstellenVonTabelle, name));

            return gdb.OpenDataset<FeatureClass>(name);
        }

        /// <summary>
        /// One row buffer is reused for every row. Each pair's key goes into Name, and its
        /// MultiPolygon, converted to an Esri polygon in the project's spatial reference, goes into
        /// Shape before the insert.
        /// </summary>
        private void WriteToFeatureClass(FeatureClass fc, List<KeyValuePair<string, MultiPolygon>> lstPoly)
        {
            using var buffer = fc.CreateRowBuffer();
            using var insertCursor = fc.CreateInsertCursor();

            var geometryConverter = new NetTopoGeometryConverter2();

            foreach (var poly in lstPoly)
            {
                var name = poly.Key;
                var thiessenpol = poly.Value;

                buffer["Name"] = name;
                buffer["Shape"] = geometryConverter.GetEsriPolygonFromNetTopoMultiPolygon(thiessenpol, _project.SpatialReference);

                insertCursor.Insert(buffer);
            }
        }

        private void LoadFeatureLayer(Uri fcUri)
        {
            var layerLoader = new LayerLoaderThiessen();

            // A null .lyrx name is passed here, so this path always uses the default renderer.
            layerLoader.CreateLayer(null,  Resources.ThiessenPolygone, fcUri);
        }

        private class LayerLoaderThiessen : LayerLoader
        {
            /// <summary>
            /// Puts the layer into the group layer returned by GetOrCreateGroupLayer("Thiessen").
            /// It applies the given .lyrx symbology if a file name is supplied, otherwise the
            /// default renderer, and then makes the layer visible.
            /// </summary>
            public void CreateLayer(string lyrxFileName, string layerName, Uri uri)
            {
                var gruppenLayer = GetOrCreateGroupLayer("Thiessen");
                var featLayer = LoadFeatureLayerForModelIntoGroupLayer(uri, layerName, gruppenLayer);

                if (!string.IsNullOrEmpty(lyrxFileName)) 
                    AdaptSymbology(featLayer, lyrxFileName);
                else
                    SetRenderer(featLayer, GetDefaultRenderer());

                featLayer.SetVisibility(true);
            }

            /// <summary>
            /// Draws each polygon with a solid black 2-point outline at alpha 100 and a fill at
            /// alpha 0, so whatever lies beneath the polygons stays visible.
            /// </summary>
            private CIMRenderer GetDefaultRenderer()
            {
                var stroke = SymbolFactory.Instance.ConstructStroke(CIMColor.CreateRGBColor(0, 0, 0, 100), 2, SimpleLineStyle.Solid);
                var polygonSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(CIMColor.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.Solid, stroke);

                return new CIMSimpleRenderer
                {
                    Symbol = polygonSymbol.MakeSymbolReference()
                };
            }
        }
    }
}
