/*
 * Builds a Laengsschnitt drawing and passes it to an attached drawing adapter. CreateLaengsschnitt
 * reads results and measures once with an ElementDrawerManager. From that measurement it derives
 * an x scale (the width left after description and spacing, divided by table width) and a y scale
 * (the remaining height divided by graph height), then remeasures and renders. If a Hintergrund
 * section exists, a second manager renders it with the same Bezugshoehe and its own x scale. Every
 * draw call group is then moved to the origin, placed relative to the others, merged into one
 * extent and dispatched. ResultAccessor must be set before construction, and AttachAdapter must be
 * called before CreateLaengsschnitt.
 */
using FogProModule.Laengsschnitt.Drawing;
using FogProModule.Laengsschnitt.Export;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace FogProModule.Laengsschnitt
{
    public class EvdaniaLaengsschnittCreator
    {
        /// <summary>
        /// Static and shared by all instances; the constructor calls SetLaengsschnitt on it, so it
        /// must be assigned first and afterwards refers to the section of the most recently
        /// constructed creator.
        /// </summary>
        public static ISqlLaengsschnittResultAccessor ResultAccessor { get; set; }
        /// <summary>
        /// Reassigned on every CreateLaengsschnitt call, and replaced a second time by the
        /// Hintergrund manager when a Hintergrund section exists.
        /// </summary>
        private ElementDrawerManager ElementDrawerManager;

        private GipsLaengsschnittDOWrapper Laengsschnitt { get; }
        private EvdaniaLaengsschnittKonfigurationDO Konfiguration { get; }
        private readonly Katalogdefinition Katalog;

        /// <summary>
        /// Set only through AttachAdapter; CreateLaengsschnitt reads its MeasureAdapter and
        /// DrawToAdapters sends every draw call to it.
        /// </summary>
        private IEvdaniaLaengsschnittDrawingAdapter DrawingAdapter;


        private ExtranSystem ExtranSystem { get; set; }

        public EvdaniaLaengsschnittCreator(GipsLaengsschnittDO laengsschnitt, Evdania.Gui.Controls.Katalogdefinition kat)
        {
            // The as cast yields null when EvdaniaSystem is of another type.
            ExtranSystem = laengsschnitt.EvdaniaSystem as ExtranSystem;
            Laengsschnitt = new GipsLaengsschnittDOWrapper(laengsschnitt, ExtranSystem);
            Katalog = kat;

            ResultAccessor.SetLaengsschnitt(Laengsschnitt);

            Konfiguration = ExtranSystem.GetFirst<EvdaniaLaengsschnittKonfigurationDO>();
            // A missing configuration only shows a message; construction continues and the null
            // Konfiguration is passed on to the drawer manager.
            if (Konfiguration == null)
            {
                MessageBox.Show("Keine Längsschnitt-Konfiguration im ExtranSystem!");
            }
        }

        /// <summary>
        /// Returns true whenever it completes. withGraph and withTable affect only the Vordergrund
        /// render and the description; the Hintergrund is always rendered as a graph without a
        /// table.
        /// </summary>
        public async Task<bool> CreateLaengsschnitt(double availableWidth, double availableHeight, bool withGraph = true, bool withTable = true)
        {
            // results need to be updated on every call of creating the Laengsschnitt Drawing
            EvdaniaLaengsschnittResultsManager resultsManager = new EvdaniaLaengsschnittResultsManager(Laengsschnitt, ResultAccessor);
            await resultsManager.ReadResults();

            ElementDrawerManager = new ElementDrawerManager(ExtranSystem, Laengsschnitt, 
                Konfiguration, Katalog, resultsManager, false);


            // Static, so every BaseDrawer measures through this adapter; DrawingAdapter is null
            // until AttachAdapter runs, which makes this line throw.
            BaseDrawer.MeasureAdapter = DrawingAdapter.MeasureAdapter;

            // Bezugshöhe ist immer die gleiche, kann also von jeder manager Instanz berechnet werden
            ElementDrawerManager.Measure();


            // Zeichne Beschreibung und Tabelle, um den Platzbedarf zu ermitteln
            Visuals.DrawCalls drawCallDescription = new();
            Visuals.DrawCalls drawCallsYAxisScale = new();
            Visuals.DrawCalls drawCallsLegenden = new();

            DescriptionDrawer drawerDescription = new DescriptionDrawer
            {
                DrawingManager = ElementDrawerManager
            };
            // Without a table the description stays empty, so its width and height count as 0 in
            // the layout below.
            if (withTable)
            {
                drawerDescription.Measure();
                drawCallDescription.AddRange(drawerDescription.Draw());
            }

            // Legends are drawn whether or not the table is shown.
            drawCallsLegenden.AddRange(drawerDescription.DrawLegenden());



            YAxisDrawer drawerYAxis = new YAxisDrawer
            {
                DrawingManager = ElementDrawerManager
            };
            // This first y-axis pass only measures the axis width for the spacing; it is cleared
            // and redrawn after the height scale is known.
            drawCallsYAxisScale.AddRange(drawerYAxis.Draw());

            // get maximum stationierung of all elements on Vordergrund (do not consider Hintergund right now)
            var vordergrundMaxStationierung = Laengsschnitt.ElementRefs.OfType<KanteDO>()
                .Sum(k => ElementDrawerManager.GetElemLength(k, Konfiguration));

            // get maximum stationierung of all elements on Hintergrund (do not consider Vordergrund right now)
            double? hintergrundMaxStationierung = null;
            // The Hintergrund length stays null without a Hintergrund section, which skips the
            // width reduction below and the second render.
            if (Laengsschnitt.HintergrundLaengsschnitt != null)
            {
                hintergrundMaxStationierung =
                    Laengsschnitt.HintergrundLaengsschnitt.ElementRefs.OfType<KanteDO>()
                        .Sum(k => ElementDrawerManager.GetElemLength(k, Konfiguration));
            }



            // Example: a y-axis width of 40 gives a spacing of 60, used on both sides horizontally
            // and vertically.
            double spacing = 1.5 * drawCallsYAxisScale.GetExtents().Width;
            double tableWidth = ElementDrawerManager.TableDrawCalls.GetExtents().Width;
            double graphHeight = ElementDrawerManager.GraphDrawCalls.GetExtents().Height;
            double descriptionWidth = drawCallDescription.GetExtents().Width;

            // Example: width 1000, description 200 and spacing 60 leave 1000 - 200 - 120 = 680 for
            // the scaled section.
            double availableScaledWidthForSL = availableWidth - descriptionWidth - 2 * spacing;
            // Example: Vordergrund 300 and Hintergrund 400 shrink 680 to 680 * 300 / 400 = 510, so
            // the Vordergrund covers only its share of the longer Hintergrund.
            if (hintergrundMaxStationierung.HasValue &&
                hintergrundMaxStationierung.Value > vordergrundMaxStationierung)
            {
                // Dann haben wir bei den Zeichnungen links und rechts Abstände.
                // Zeichne so, als wären die Zeichungsflächen kleiner..
                availableScaledWidthForSL *= vordergrundMaxStationierung / hintergrundMaxStationierung.Value;
            }

            double elemScaleX;
            // tableWidth comes from the first, unscaled Measure, so this factor makes the table
            // exactly the computed width; e.g. 510 / 255 = 2.
            elemScaleX = availableScaledWidthForSL / tableWidth; 
            ElementDrawerManager.ElemScale = elemScaleX;
            // So können die Spalten Namen und Kommentar wegfallen, 
            // falls die Tabelle mit KommentareinheitenZeilen erstmal zu breit wäre.
            ElementDrawerManager.Measurements.KommentarCellHeight = 0.0;
            // Remeasures with the new ElemScale and the comment cell height set to 0.
            ElementDrawerManager.Measure();
            
            // Löschen aller vorherigen Zeichenrequests
            ElementDrawerManager.Reset();


            // Grafikgröße nun mit den skalierten Werten erfasst!
            Visuals.DrawCalls drawCallsGraph = ElementDrawerManager.GraphDrawCalls;
            // drawCallsGraph first receives the Bezugshoehen draw calls below, before Render runs.
            Visuals.DrawCalls drawCallsTable = ElementDrawerManager.TableDrawCalls;

            // Rendern des Längsschnitts mit x-Skalierung zur Anpassung an die vordergrund Tabellenbreite (falls Tabelle verschoben ist, dann ist skalierte Breite geringer).
            drawCallDescription.Clear();
            // The description is redrawn so that it matches the remeasured layout.
            if (withTable)
            {
                drawCallDescription.AddRange(drawerDescription.Draw());
            }

            double descriptionHeight = (withTable ? drawCallDescription.GetExtents().Height : 0.0);
            double availableScaledHeightForDrawing = availableHeight - descriptionHeight - 2 * spacing;
            // The height is clamped to at least 100 so the y scale stays positive; e.g. height
            // 300, description 150 and spacing 60 give 30, which is raised to 100.
            if (availableScaledHeightForDrawing < 100.0)
            {
                availableScaledHeightForDrawing = 100.0;
            }
            // graphHeight was read before the remeasure; e.g. 600 / 200 gives 3.
            double elemScaleY = availableScaledHeightForDrawing / graphHeight;

            // Multiplies rather than assigns, so the y scale is applied on top of the manager's
            // existing Hoehenfaktor.
            ElementDrawerManager.Hoehenfaktor *= elemScaleY;

            Drawing.BezugshoehenDrawer drawerBezugshoehen = new Drawing.BezugshoehenDrawer
            {
                DrawingManager = ElementDrawerManager
            };
            drawCallsGraph.AddRange(drawerBezugshoehen.Draw());

            drawCallsYAxisScale.Clear();
            // A fresh drawer after the Hoehenfaktor change, so the scale labels use the scaled
            // heights.
            drawerYAxis = new YAxisDrawer
            {
                DrawingManager = ElementDrawerManager
            };
            drawCallsYAxisScale.AddRange(drawerYAxis.Draw());

            ElementDrawerManager.Render(withGraph, withTable);
            // Read after Render and given to the Hintergrund manager as PredefinedBezugshoehe, so
            // both sections share one vertical reference.
            double bezugshoeheVordergrundStrang = ElementDrawerManager.Bezugshoehe;




            // Without a Hintergrund these stay null and 0, and the null-conditional calls below
            // skip it.
            Visuals.DrawCalls drawCallsHintergrundGraph = null;
            double hintergrundLaengsschnittOffsetLeftInScaledUnits = 0.0; // default: no horizontal shift
            if (Laengsschnitt.HintergrundLaengsschnitt != null)
            {
                var hintergrund = Laengsschnitt.HintergrundLaengsschnitt;
                EvdaniaLaengsschnittResultsManager hintergrundResultsManager = new EvdaniaLaengsschnittResultsManager(hintergrund, ResultAccessor);
                await hintergrundResultsManager.ReadResults();

                // From here on the field refers to the Hintergrund manager, not the Vordergrund
                // one.
                ElementDrawerManager = new ElementDrawerManager(ExtranSystem, hintergrund, 
                    Konfiguration, Katalog, hintergrundResultsManager, true)
                {
                    // guarantee same Bezugshöhe
                    PredefinedBezugshoehe = bezugshoeheVordergrundStrang
                };

                // get both Hintergrundlängsschnitt offset definitions
                double offsetLeft = (Laengsschnitt.HintergrundLSOffsetLinks ?? 0.0);
                // A missing offset counts as 0.
                double offsetRight = (Laengsschnitt.HintergrundLSOffsetRechts ?? 0.0);

                // case 1: scale vLS/hLS so that they each fit only fully into the vordergrundStationierung
                if (Laengsschnitt.Inner.HgLSDrawVollLaenge)
                {
                    // everything shall be drawn in full length, simulating full-overlap visualization with all elements
                    ElementDrawerManager.ElemScale = elemScaleX;
                    // Full length: the Hintergrund uses the Vordergrund x scale and gets no
                    // horizontal shift.
                    ElementDrawerManager.Hoehenfaktor *= elemScaleY;
                }
                // case 2: use manually defined offsets to have a different scale for the horizontal axis of hintergrund
                else
                {
                    // hintergrundMaxStationierung has a value here because a Hintergrund exists.
                    // Example: scale 2, lengths 300 and 400, offsets left 20 and right 10 give 2 *
                    // 400 / (300 - 20 + 10) ≈ 2.76.
                    ElementDrawerManager.ElemScale = elemScaleX * Math.Max(vordergrundMaxStationierung,
                                                                       hintergrundMaxStationierung.Value) /
                                                                   (Math.Min(hintergrundMaxStationierung.Value, vordergrundMaxStationierung) -
                                                                    offsetLeft + offsetRight);
                    // The left offset is converted with the Vordergrund scale and becomes the
                    // Hintergrund's x shift; e.g. 20 * 2 = 40.
                    hintergrundLaengsschnittOffsetLeftInScaledUnits = offsetLeft * elemScaleX;
                    ElementDrawerManager.Hoehenfaktor *= elemScaleY;
                }

                // Only the graph is rendered for the Hintergrund.
                ElementDrawerManager.Render(true, false);

                drawCallsHintergrundGraph = ElementDrawerManager.GraphDrawCalls;
            }

            // Each group is moved to start at the origin so the offsets below can place it; the
            // y-axis scale keeps its vertical coordinates.
            drawCallsGraph.TranslateToOrigin(horizontal: false, translateX: true, translateY: true);
            drawCallsHintergrundGraph?.TranslateToOrigin(horizontal: false, translateX: true, translateY: true);
            drawCallsTable.TranslateToOrigin(horizontal: true, translateX: true, translateY: true);
            drawCallDescription.TranslateToOrigin(horizontal: true, translateX: true, translateY: true);
            drawCallsYAxisScale.TranslateToOrigin(horizontal: true, translateX: true, translateY: false);
            drawCallsLegenden.TranslateToOrigin(horizontal: true, translateX: true, translateY: true);




            // Layout in origin coords
            double descX = drawCallDescription.GetExtents().Width;
            // Taken after the move to the origin, so these are the description's width and the
            // table's height.
            double tableY = drawCallsTable.GetExtents().Height;


            // 1) Graph: right of the description, below the table
            TranslateTransform graphTranslate = new TranslateTransform(descX + spacing, tableY + spacing);
            drawCallsGraph.Transform(graphTranslate);

            // 2) Hintergrund: same position as the graph, shifted by the left offset
            TranslateTransform hgLaengsschnittMoveTranslate = new TranslateTransform(
                descX + spacing + hintergrundLaengsschnittOffsetLeftInScaledUnits, tableY + spacing);
            drawCallsHintergrundGraph?.Transform(hgLaengsschnittMoveTranslate);

            // 3) Legend: below the table, left of the graph
            TranslateTransform legendTranslate = new TranslateTransform(0.0, tableY + spacing);
            drawCallsLegenden.Transform(legendTranslate);

            // 4) Table: on top, aligned with the graph
            TranslateTransform tableTranslate = new TranslateTransform(graphTranslate.X, 0.0);
            drawCallsTable.Transform(tableTranslate);

            // 5) Y-axis scale: just left of the graph, on the graph's level
            TranslateTransform skalaTranslate = new TranslateTransform(
                graphTranslate.X - 1.1 * drawCallsYAxisScale.GetExtents().Width, graphTranslate.Y);
            // The scale is shifted left by 1.1 times its own width, leaving a gap of a tenth of
            // that width; e.g. width 40 puts it 44 left of the graph.
            drawCallsYAxisScale.Transform(skalaTranslate);




            // graph drawing extents
            List<Rect> extentRects = new List<Rect>()
            {
                drawCallsGraph.GetExtents(),
                drawCallsTable.GetExtents(),
                drawCallDescription.GetExtents(),
                drawCallsYAxisScale.GetExtents(),
                drawCallsLegenden.GetExtents()
            };
            if (drawCallsHintergrundGraph != null)
            {
                extentRects.Add(drawCallsHintergrundGraph.GetExtents());
            }
            // One rectangle enclosing every group, used to set up the adapter.
            Rect graphExtents = GetLaengsschnittExtents(extentRects);

            // Erstellung der Längsschnitt Drawables
            DrawToAdapters(graphExtents, drawCallsHintergrundGraph, drawCallsTable, drawCallsGraph, drawCallDescription, drawCallsLegenden, drawCallsYAxisScale);

            return true;
        }

        private Rect GetLaengsschnittExtents(List<Rect> extentRects)
        {
            return MergeExtents(extentRects);
        }

        /// <summary>
        /// Sends the groups to the adapter in a fixed order: Hintergrund, table, graph, y-axis
        /// scale, description and legends, then Finish.
        /// </summary>
        private void DrawToAdapters(
            Rect extents,
            Visuals.DrawCalls drawCallsHintergrundGraph,
            Visuals.DrawCalls drawCallsTable, 
                                    Visuals.DrawCalls drawCallsGraph, 
                                    Visuals.DrawCalls drawCallsDescription, 
                                    Visuals.DrawCalls drawCallsLegenden,
            Visuals.DrawCalls drawCallsYAxisScale)
        {
            // ReSharper disable once BadListLineBreaks
            Visuals.EvdaniaDrawCallDispatcher dispatcher = new Visuals.EvdaniaDrawCallDispatcher();

            dispatcher.SetupAndAddAdapter(DrawingAdapter, ExtranSystem, Laengsschnitt.Inner, extents);

            if (drawCallsHintergrundGraph != null)
            {
                dispatcher.Draw(drawCallsHintergrundGraph);
            }

            dispatcher.Draw(drawCallsTable);

            dispatcher.Draw(drawCallsGraph);
            dispatcher.Draw(drawCallsYAxisScale);

            dispatcher.Draw(drawCallsDescription);
            dispatcher.Draw(drawCallsLegenden);

            dispatcher.Finish();
        }


        /// <summary>
        /// Starts at Rect.Empty and grows through Union to the smallest rectangle holding every
        /// input; an empty list returns Rect.Empty.
        /// </summary>
        private Rect MergeExtents(List<Rect> extents)
        {
            // ReSharper disable once BadListLineBreaks
            Rect res = Rect.Empty;
            foreach(var rect in extents)
            {
                res.Union(rect);
            }

            return res;
        }

        /// <summary>
        /// Must be called before CreateLaengsschnitt, which reads the adapter's MeasureAdapter.
        /// </summary>
        public void AttachAdapter(IEvdaniaLaengsschnittDrawingAdapter adapter)
        {
            DrawingAdapter = adapter;
        }
    }
}
