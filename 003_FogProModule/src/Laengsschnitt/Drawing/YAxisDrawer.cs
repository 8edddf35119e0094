using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Draws the vertical height axis from the reference height up to the highest manhole cover,
    /// ground or pipe crown, with ticks every 0.1 and labels every 0.5.
    /// </summary>
    internal class YAxisDrawer : BaseDrawer
    {
        // Richtwert für den Abstand einer Y-Achsen-Markierung in Modelleinheiten.
        private const double TickSpacingModelUnits = 0.1;

        // Richtwert für den Abstand zwischen zwei beschrifteten Y-Achsen-Markierungen in Modelleinheiten.
        private const double MajorTickIntervalModelUnits = 0.5;

        /// <summary>
        /// DrawTick uses its own literal widths of 8 and 4 instead of this constant.
        /// </summary>
        private const int BaseTickWidth = 4;

        // Gleichheitsprüfungstoleranz für Fließkomma-Positionen.
        private const double Epsilon = 0.000000001;

        /// <summary>
        /// Zeichnet die Y-Achsenlinien des Längsschnitts und beschriftete Maßstabseinteilungen
        /// basierend auf der Höhenbandbreite entlang der aktuellen Stationierung.
        /// </summary>
        /// <returns>Liste der zu zeichnenden Visualisierungen.</returns>
        public override DrawCalls Draw()
        {
            // Liste zum Abruf der Zeichnungen vorbereiten
            DrawCalls drawCalls = new DrawCalls();

            //Ermittle die maximalen Höhenwerte im Längsschnitt-Wrapper

            double maximaleDeckelhoehe = ((DrawingManager.LaengsschnittWrapper
                                        .KnotenRefs.OfType<SchachtDO>().Where(s => s.Deckelhoehe0.HasValue).Select(s => s.Deckelhoehe0.Value)).DefaultIfEmpty(DrawingManager.Bezugshoehe).Max());
            double maximaleGelaendehoehe = ((DrawingManager.LaengsschnittWrapper
                                        .KnotenRefs.OfType<SchachtDO>().Where(s => s.Gelaendehoehe0.HasValue).Select(s => s.Gelaendehoehe0.Value)).DefaultIfEmpty(DrawingManager.Bezugshoehe).Max());

            // The pipe crown is the higher of the two bottom heights plus the profile height
            // Geometrie1.
            double maximalesKantenHoeheneintrag = ((DrawingManager.LaengsschnittWrapper
                                        .KantenRefs.OfType<KanteProfilDO>().Select(k => k.SohlhoeheObenOr0 > k.SohlhoeheUntenOr0 ? k.SohlhoeheObenOr0 + k.Geometrie1 : k.SohlhoeheUntenOr0 + k.Geometrie1)).DefaultIfEmpty(DrawingManager.Bezugshoehe).Max());


            // zur Prüfung das Maximalwert vorbereiten
            double maximalenHoeheneintrag = AdjustHeight(new double[]
                                                {
                                                    maximaleDeckelhoehe,
                                                    maximaleGelaendehoehe,
                                                    maximalesKantenHoeheneintrag,

                                                }.Max());

            var yBasis = AdjustHeight(DrawingManager.Bezugshoehe);
            var xAchse = DrawingManager.Stationierung;
            // Y-Achse zeichnen
            DrawAxisLine(drawCalls, xAchse, yBasis, maximalenHoeheneintrag);

            // The tick spacing is converted through the height scale as a difference, so any fixed
            // offset in AdjustHeight cancels out.
            double teilstrichAbstand = AdjustHeight(TickSpacingModelUnits) - AdjustHeight(0);


            int majorTickEvery = MajorTickEvery(TickSpacingModelUnits, MajorTickIntervalModelUnits);

            int tickIndex = 0;
            double lastTickY = yBasis; // Setze den letzten Teilstrich auf die Basishöhe

            // Epsilon stops the top tick from being lost to accumulated floating-point error when
            // it lands exactly on the maximum.
            for (double y = yBasis; y <= maximalenHoeheneintrag + Epsilon; y += teilstrichAbstand)
            {
                bool isMajorTick = IsMajorTick(tickIndex, majorTickEvery);
                // Labels are computed from the unscaled reference height and the tick index, not
                // from y, so they show real heights; tick 7 reads reference + 0.70.
                string label = FormatLabel(DrawingManager.Bezugshoehe, tickIndex);

                DrawTick(drawCalls, xAchse, y, isMajorTick, isMajorTick, label);
                lastTickY = y;

                tickIndex++;
            }

            // With no ticks the index passed here would be -1; the guard only checks for an empty
            // list, and the axis line is always in it, so that line would then be removed instead.
            EnsureFinalTickHasLabel(drawCalls, xAchse, lastTickY, DrawingManager.Bezugshoehe, tickIndex - 1);

            return drawCalls;
        }

        /// <summary>
        /// Zeichnet die Hauptachse entlang der vertikalen Höhenspanne.
        /// </summary>
        /// <param name="drawCalls">Collection der zu zeichnenden Elemente.</param>
        /// <param name="x">X-Koordinate der Achse.</param>
        /// <param name="yMin">Untere Höhengrenze in Modelleinheiten.</param>
        /// <param name="yMax">Obere Höhengrenze in Modelleinheiten.</param>
        private static void DrawAxisLine(DrawCalls drawCalls, double x, double yMin, double yMax)
        {
            Vector3D start = new Vector3D(x, yMin, 0);
            Vector3D end = new Vector3D(x, yMax, 0);
            drawCalls.Add(new LineDrawCall(start, end));
        }

        /// <summary>
        /// Berechnet, wie viele Teilstriche vergehen, bis ein neuer Hauptteilstrich gesetzt wird,
        /// auf Basis des Teilstrichabstandes und der gewünschten Hauptteilstrichdistanz.
        /// </summary>
        /// <param name="spacing">Abstand zwischen zwei Teilstrichen in Modelleinheiten.</param>
        /// <param name="majorInterval">Gewünschter Hauptteilstrichabstand für Anzeige und Beschriftung.</param>
        /// <returns>Anzahl an Teilstrichen für die Bestimmung des Hauptteilstrichs.</returns>
        private static int MajorTickEvery(double spacing, double majorInterval)
        {
            // 0.5 / 0.1 is close to but not exactly 5 in floating point, so the result is rounded
            // rather than truncated to get 5.
            int every = (int)Math.Round(majorInterval / spacing);
            return Math.Max(1, every);
        }

        /// <summary>
        /// Prüft, ob der Teilstrich mit dem übergebenen Index ein Hauptteilstrich ist,
        /// d.h. ob der Index ohne Rest durch majorEvery teilbar ist.
        /// </summary>
        /// <param name="tickIndex"></param>
        /// <param name="majorEvery">Anzahl an Teilstrichen für die Bestimmung des Hauptteilstrichs.</param>
        /// <returns></returns>
        private static bool IsMajorTick(int tickIndex, int majorEvery)
        {
            return tickIndex % majorEvery == 0;
        }

        private static string FormatLabel(double referenceModelHeight, int tickIndex)
        {
            double value = referenceModelHeight + tickIndex * TickSpacingModelUnits;
            return value.ToString("N2");
        }

        private void EnsureFinalTickHasLabel(DrawCalls drawCalls, double x, double y, double referenceModelHeight, int lastTickIndex)
        {
            if (drawCalls.Count == 0)
            {
                return;
            }

            // Entferne den letzten Aufruf, damit der letzte Teilstrich auf jeden Fall eine Beschriftung hat.
            drawCalls.RemoveAt(drawCalls.Count - 1);

            double value = referenceModelHeight + lastTickIndex * TickSpacingModelUnits;
            string finalLabel = value.ToString("N2");

            DrawTick(drawCalls, x, y, false, true, finalLabel);
        }

        /// <summary>
        /// Zeichnet einen einzelnen Achsenstrich mit optionalem Beschriftungstext.
        /// </summary>
        /// <param name="drawCalls">Collection der zu zeichnenden Elemente.</param>
        /// <param name="x">X-Koordinate der Achse.</param>
        /// <param name="y">Y-Koordinate des Teilstrichs in Modelleinheiten.</param>
        /// <param name="isMajorTick">True, wenn der Teilstrich ein Hauptteilstrich ist.</param>
        /// <param name="hasLabel">True, wenn eine Beschriftung an den Teilstrich angehängt werden soll.</param>
        /// <param name="label">Beschriftungstext.</param>
        private void DrawTick(DrawCalls drawCalls, double x, double y, bool isMajorTick, bool hasLabel, string label)
        {
            // Linien Endpunkte
            int lineLength = isMajorTick ? 8 : 4;
            Vector3D start = new Vector3D(x - lineLength, y, 0);
            Vector3D end = new Vector3D(x, y, 0);

            // Teilstrich zeichnen
            LineDrawCall tickLine = new LineDrawCall(start, end)
            {
                Thickness = isMajorTick ? 2 : 1
            };
            drawCalls.Add(tickLine);

            // Abbruch, falls keine Beschriftung erwünscht
            if (!hasLabel)
            {
                return;
            }

            // Gerenderten Text messen
            Size textSize = MeasureText(label);

            // Position des Textes anpassen: Strichlänge + Textbreite nach links, vertikal um die halbe Texthöhe versetzt
            Vector3D labelPosition = new Vector3D(x - lineLength - textSize.Width, y + textSize.Height / 2, 0);

            // Text zeichnen
            drawCalls.Add(new TextDrawCall(label, labelPosition, null, 0));
        }
    }
}
