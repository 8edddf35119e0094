using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FogProModule.Laengsschnitt.config;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Walks the elements of one longitudinal section in path order and lets the drawer of each
    /// element's kind draw it into the graph and the table. While an element is drawn, the
    /// manager holds its position (stationing, length) and its neighbouring nodes.
    /// </summary>
    internal class ElementDrawerManager
    {
        /// <summary>
        /// Drawn width of a node.
        /// </summary>
        public readonly double DEFAULT_KNOTENDURCHMESSER = 1.0;

        /// <summary>
        /// Drawn length of an edge that has neither a length of its own nor a geometry.
        /// </summary>
        private const double _defaultKantenLaenge = 10.0;

        private readonly List<BaseKantenDrawer> _kantenDrawers;
        private readonly List<BaseKnotenDrawer> _knotenDrawers;
        private readonly bool _isHintergrund;
        private readonly double _berechneteBezugshoehe;

        public ElementDrawerManager(ExtranSystem extranSystem, GipsLaengsschnittDOWrapper laengsschnitt,
            EvdaniaLaengsschnittKonfigurationDO konfiguration, Katalogdefinition katalog,
            EvdaniaLaengsschnittResultsManager resultsManager, bool isHintergrund)
        {
            LaengsschnittWrapper = laengsschnitt;
            Konfiguration = konfiguration;
            Katalog = katalog;
            ResultsManager = resultsManager;
            _isHintergrund = isHintergrund;

            Hoehenfaktor = konfiguration.Hoehenfaktor;
            TextDrawCall.TexthoehenFaktor = konfiguration.Texthoehe;
            TextDrawCall.FontName = konfiguration.Schriftart;
            BoundTextDrawCall.TexthoehenFaktor = konfiguration.Texthoehe;
            BoundTextDrawCall.FontName = konfiguration.Schriftart;

            ColumnAttributeHelper = new EvdaniaLaengsschnittColumnAttributes(Path.GetDirectoryName(typeof(ElementDrawerManager).Assembly.Location));
            _berechneteBezugshoehe = BerechneBezugshoehe(laengsschnitt);

            // The special drawers come first; the base drawers take every other node and edge.
            _kantenDrawers = new List<BaseKantenDrawer> { new WehrDrawer(), new BaseKantenDrawer() };
            _knotenDrawers = new List<BaseKnotenDrawer> { new AuslassDrawer(), new VersickerungsElementDrawer(), new BaseKnotenDrawer() };
            foreach (BaseDrawer drawer in _kantenDrawers.Cast<BaseDrawer>().Concat(_knotenDrawers))
            {
                drawer.DrawingManager = this;
                drawer.ColorSet = ColorSet;
            }
        }

        public GipsLaengsschnittDOWrapper LaengsschnittWrapper { get; }

        public EvdaniaLaengsschnittKonfigurationDO Konfiguration { get; }

        /// <summary>
        /// Der Katalog mit den Anzeigenamen der Objekttypen
        /// </summary>
        public Katalogdefinition Katalog { get; }

        public EvdaniaLaengsschnittResultsManager ResultsManager { get; }

        public EvdaniaLaengsschnittColumnAttributes ColumnAttributeHelper { get; }

        public ColorSet ColorSet { get; } = new ColorSet();

        public LaengsschnittMeasurements Measurements { get; } = new LaengsschnittMeasurements();

        /// <summary>
        /// While true, the drawers record the space their texts need in Measurements.
        /// </summary>
        public bool MeasureMode { get; private set; }

        /// <summary>
        /// Drawing units per metre of stationing.
        /// </summary>
        public double ElemScale { get; set; } = 1.0;

        /// <summary>
        /// Drawing units per metre of height; starts with the configured factor.
        /// </summary>
        public double Hoehenfaktor { get; set; }

        /// <summary>
        /// A reference height given from outside (e.g. that of the foreground section), used
        /// instead of the one computed from this section.
        /// </summary>
        public double? PredefinedBezugshoehe { get; set; }

        /// <summary>
        /// The reference height the graph stands on.
        /// </summary>
        public double Bezugshoehe => PredefinedBezugshoehe ?? _berechneteBezugshoehe;

        public DrawCalls GraphDrawCalls { get; } = new DrawCalls();

        public DrawCalls TableDrawCalls { get; } = new DrawCalls();

        public ElementDO CurrentElement { get; private set; }

        /// <summary>
        /// The node at the start of the current edge in path order (for a node: the node itself).
        /// </summary>
        public KnotenDO KnotenVorneRef { get; private set; }

        /// <summary>
        /// The node at the end of the current edge in path order (for a node: the node itself).
        /// </summary>
        public KnotenDO KnotenHintenRef { get; private set; }

        public bool CurrentKanteIsLast { get; private set; }

        /// <summary>
        /// Drawing x of the start of the current element.
        /// </summary>
        public double Stationierung { get; private set; }

        /// <summary>
        /// Drawing length of the current element (0 for a node).
        /// </summary>
        public double ElementLaenge { get; private set; }

        /// <summary>
        /// Stationing in metres of the start of the current element, as written in the table.
        /// </summary>
        public double StationierungText { get; private set; }

        /// <summary>
        /// Length in metres of the current element, as written in the table.
        /// </summary>
        public double ElementLaengeText { get; private set; }

        /// <summary>
        /// Stationing of the first node of the section; added to every stationing written.
        /// </summary>
        public double StationierungOffset { get; set; }

        public double XKoordinateVorne => Stationierung;

        public double XKoordinateHinten => Stationierung + ElementLaenge;

        public double TextHoehenFaktor => TextDrawCall.TexthoehenFaktor;

        /// <summary>
        /// Length in metres an edge takes in the section: a conduit its simulation length or its
        /// drawn length as configured, any other edge the length of its geometry.
        /// </summary>
        public double GetElemLength(KanteDO kante, EvdaniaLaengsschnittKonfigurationDO konfiguration)
        {
            if (kante is RohrDO rohr)
            {
                if (konfiguration.UseRohrSimLaenge || rohr.BerechneteLaenge == null)
                {
                    return rohr.Laenge;
                }
                return rohr.BerechneteLaenge.Value;
            }
            double? geometrieLaenge = kante.Geometry?.Length;
            return geometrieLaenge > 0 ? geometrieLaenge.Value : _defaultKantenLaenge;
        }

        /// <summary>
        /// Draws graph and table once while recording the space the texts need; the draw calls
        /// stay in GraphDrawCalls and TableDrawCalls so their extents can be measured.
        /// </summary>
        public void Measure()
        {
            Reset();
            MeasureMode = true;
            try
            {
                DrawElements(true, true);
            }
            finally
            {
                MeasureMode = false;
            }
        }

        /// <summary>
        /// Löscht alle bisherigen Zeichenaufrufe (die Listen bleiben dieselben Objekte)
        /// </summary>
        public void Reset()
        {
            GraphDrawCalls.Clear();
            TableDrawCalls.Clear();
        }

        /// <summary>
        /// Adds the draw calls of all elements to GraphDrawCalls and TableDrawCalls. A background
        /// section is drawn behind everything, in the background line type.
        /// </summary>
        public void Render(bool withGraph, bool withTable)
        {
            DrawElements(withGraph, withTable);

            if (_isHintergrund)
            {
                foreach (DrawCall drawCall in GraphDrawCalls)
                {
                    drawCall.ZIndex = EZIndex.ForceBackground;
                    if (drawCall is LineDrawCall line)
                    {
                        line.LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Hintergrund;
                    }
                    else if (drawCall is PolylineDrawCall polyline)
                    {
                        polyline.LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Hintergrund;
                    }
                }
            }
        }

        private void DrawElements(bool withGraph, bool withTable)
        {
            List<ElementDO> elements = LaengsschnittWrapper.ElementRefs;
            int lastKanteIndex = elements.FindLastIndex(e => e is KanteDO);
            double station = 0.0;

            for (int i = 0; i < elements.Count; i++)
            {
                CurrentElement = elements[i];
                StationierungText = station;
                Stationierung = station * ElemScale;

                BaseDrawer drawer;
                if (CurrentElement is KanteDO kante)
                {
                    // The neighbours in the path; where a node is missing there, the edge's own
                    // node at that end is taken.
                    KnotenVorneRef = (i > 0 ? elements[i - 1] as KnotenDO : null) ?? kante.SchachtObenRef;
                    KnotenHintenRef = (i + 1 < elements.Count ? elements[i + 1] as KnotenDO : null) ?? kante.SchachtUntenRef;
                    CurrentKanteIsLast = i == lastKanteIndex;
                    ElementLaengeText = GetElemLength(kante, Konfiguration);
                    drawer = _kantenDrawers.First(d => d.DrawsType.IsInstanceOfType(kante));
                }
                else
                {
                    KnotenVorneRef = CurrentElement as KnotenDO;
                    KnotenHintenRef = KnotenVorneRef;
                    CurrentKanteIsLast = false;
                    ElementLaengeText = 0.0;
                    drawer = _knotenDrawers.First(d => d.DrawsType.IsInstanceOfType(CurrentElement));
                }
                ElementLaenge = ElementLaengeText * ElemScale;

                if (withGraph)
                {
                    GraphDrawCalls.AddRange(drawer.Draw());
                }
                if (withTable)
                {
                    TableDrawCalls.AddRange(drawer.DrawTabelle());
                }

                station += ElementLaengeText;
            }
        }

        /// <summary>
        /// The lowest bottom height of the section's nodes and edges, rounded down to whole metres,
        /// less one metre; 0 when no bottom height is known.
        /// </summary>
        private static double BerechneBezugshoehe(GipsLaengsschnittDOWrapper laengsschnitt)
        {
            var hoehen = new List<double>();
            foreach (ElementDO element in laengsschnitt.ElementRefs)
            {
                if (element is KnotenDO knoten && knoten.Sohlhoehe0.HasValue)
                {
                    hoehen.Add(knoten.Sohlhoehe0.Value);
                }
                else if (element is KanteSohleDO kante)
                {
                    // Only bottom heights the edge has of its own; an unset one is not 0 m.
                    hoehen.AddRange(new[] { kante.SohlhoeheObenNullable, kante.SohlhoeheUntenNullable }.Where(h => h.HasValue).Select(h => h.Value));
                }
            }
            return hoehen.Count == 0 ? 0.0 : Math.Floor(hoehen.Min()) - 1.0;
        }
    }
}
