/*
 * Draws an infiltration element at a node of the longitudinal section: the base node drawing comes
 * first, then one outline for the element and one vertical connecting line. Draw picks the element
 * color and hands off to CreateVersickerungsElement, which chooses the outline builder by Typ.
 * Each builder reports, through an out parameter, the height where the connecting line must end.
 * That is why the connecting line is added only after the outline is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Simulation;

namespace FogProModule.Laengsschnitt.Drawing
{
    class VersickerungsElementDrawer : BaseKnotenDrawer
    {
        public override Type DrawsType
        {
            get
            {
                return typeof(VersickerungselementDO);
            }
        }

        /// <summary>
        /// Assumes DrawingManager.CurrentElement is a VersickerungselementDO. The element drawing
        /// is appended after the base node drawing.
        /// </summary>
        public override DrawCalls Draw()
        {
            DrawCalls drawCalls = base.Draw();

            VersickerungselementDO versickerungElementDO = DrawingManager.CurrentElement as VersickerungselementDO;

            return CreateVersickerungsElement(drawCalls, versickerungElementDO, this.ColorSet.GetColor(EColorPurpose.ElemColor, versickerungElementDO)); ;
        }

        /// <summary>
        /// Createst ein Versickerungselement anhand des Typs
        /// </summary>
        /// <param name="drawCalls"></param>
        /// <param name="versickerungselementDO"></param>
        /// <returns></returns>
        private DrawCalls CreateVersickerungsElement(DrawCalls drawCalls, VersickerungselementDO versickerungselementDO, Color? color)
        {
            double sohlhoehe, gelaendehoehe, kellerradius;
            // Both raw heights must be present. Otherwise only the base node drawing is returned,
            // with no outline and no connecting line.
            if (!versickerungselementDO.Sohlhoehe0.HasValue || !versickerungselementDO.Gelaendehoehe0.HasValue)
                return drawCalls;

            // From here on, all heights are in the units returned by AdjustHeight. The chosen
            // builder overwrites sohlhoehe below.
            sohlhoehe = AdjustHeight(versickerungselementDO.Sohlhoehe);
            gelaendehoehe = AdjustHeight(versickerungselementDO.Gelaendehoehe);

            // Kellerradius
            kellerradius = DrawingManager.DEFAULT_KNOTENDURCHMESSER / 2;


            PolylineDrawCall versickerungselement = null;

            // Keller and Schacht share the rectangular shaft outline, and Mulde gets the parabolic
            // trough. Every type uses half the default node diameter as its half-width.
            if (versickerungselementDO.Typ == EVersickerungselement.Keller)
            {
                // Sickerschacht
                versickerungselement = CreateVersickerungsSchacht(versickerungselementDO, sohlhoehe, kellerradius, gelaendehoehe, color, out sohlhoehe);
                versickerungselement.LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Hintergrund;
            }
            else if (versickerungselementDO.Typ == EVersickerungselement.Mulde)
            {

                // Muldenelement
                versickerungselement = CreateVersickerungsMulde(versickerungselementDO, sohlhoehe, kellerradius, gelaendehoehe, color, out sohlhoehe);
                versickerungselement.LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Hintergrund;
            }
            else if (versickerungselementDO.Typ == EVersickerungselement.Schacht)
            {
                // Sickerschacht
                versickerungselement = CreateVersickerungsSchacht(versickerungselementDO, sohlhoehe, kellerradius, gelaendehoehe, color, out sohlhoehe);
                versickerungselement.LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Hintergrund;
            }
            drawCalls.Add(versickerungselement);

            // Vertical line at the station from the adjusted reference height to the sole reported
            // by the builder. For a shaft that is the adjusted sole; for a trough it is the
            // lowered trough bottom.
            drawCalls.Add(new LineDrawCall() // Abgang
            {
                Start = new Vector3D(DrawingManager.Stationierung, AdjustHeight(DrawingManager.Bezugshoehe), 0),
                End = new Vector3D(DrawingManager.Stationierung, sohlhoehe, 0),
                Color = color,
                Entity = versickerungselementDO,
            });

            return drawCalls;

        }

        /// <summary>
        /// Erzeugt einen Sickerschacht 
        /// </summary>
        /// <param name="versickerungselementDO"></param>
        /// <param name="sohlhoehe"></param>
        /// <param name="schachtRadius"></param>
        /// <param name="gelaendehoehe"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private PolylineDrawCall CreateVersickerungsSchacht(VersickerungselementDO versickerungselementDO, double sohlhoehe, double schachtRadius, double gelaendehoehe, Color? color, out double correctedSohlhoehe)
        {
            // A shaft leaves the sole height unchanged, so the connecting line ends at the bottom
            // of the rectangle.
            correctedSohlhoehe = sohlhoehe;
            // The points run from the bottom centre to the left, up the left wall to ground level,
            // across, down the right wall and back to the bottom centre, which closes the shape.
            // Example: station 10 and radius 0.5 put the walls at x 9.5 and 10.5.
            return new PolylineDrawCall()
            {
                DefiningGeometry = new List<Vector3D>()
                {
                    new Vector3D(DrawingManager.Stationierung         , sohlhoehe    , 0),
                    new Vector3D(DrawingManager.Stationierung-schachtRadius, sohlhoehe    , 0),
                    new Vector3D(DrawingManager.Stationierung-schachtRadius, gelaendehoehe, 0),
                    new Vector3D(DrawingManager.Stationierung+schachtRadius, gelaendehoehe, 0),
                    new Vector3D(DrawingManager.Stationierung+schachtRadius, sohlhoehe    , 0),
                    new Vector3D(DrawingManager.Stationierung             , sohlhoehe    , 0),

                },
                Color = color,
                ZIndex = EZIndex.ForceForeground,

                Entity = versickerungselementDO,


            };
        }

        private double MuldenParabel(double x, double sohlhoehe)
        {

            // Unscaled parabola y = x² + sohlhoehe, lowest at x = 0, so over a half-width r it
            // rises by r².
            return Math.Pow(x, 2) + sohlhoehe;
        }

        /// <summary>
        /// Erzeugt eine Versickerungsmulde als parabelförmige, geschlossene Polylinie bis zur Geländehöhe.
        /// </summary>
        /// <param name="versickerungselementDO"></param>
        /// <param name="sohlhoehe"></param>
        /// <param name="schachtRadius"></param>
        /// <param name="gelaendehoehe"></param>
        /// <param name="color"></param>
        /// <param name="correctedSohlhoehe"></param>
        /// <returns></returns>
        private PolylineDrawCall CreateVersickerungsMulde(VersickerungselementDO versickerungselementDO, double sohlhoehe, double schachtRadius, double gelaendehoehe, Color? color, out double correctedSohlhoehe)
        {
            // Samples x from −r to r in steps of r/10, which gives about 21 points relative to the
            // station.
            List<Vector3D> tickList = new List<Vector3D>();
            // Parabal berechnen
            for (double i = -schachtRadius; i <= schachtRadius; i += schachtRadius / 10)
            {
                tickList.Add(new Vector3D(i, MuldenParabel(i, sohlhoehe), 0));
            }

            // Normierung des Minimums auf die sohlhoehe
            double anpassung = tickList.Max(p => p.Y) - tickList.Min(p => p.Y); // MAximum minus das Minimum

            // anpassung is the parabola's height difference over the samples, which is r² up to
            // rounding. Subtracting it puts the rims at sohlhoehe and the bottom r² lower.
            // Example: r = 0.5 gives anpassung 0.25.
            List<Vector3D> koordTickList = new List<Vector3D>();

            foreach (Vector3D tick in tickList)
            {
                koordTickList.Add(new Vector3D(tick.X + DrawingManager.Stationierung, tick.Y - anpassung, 0));
            }

            // Extrapunkte
            koordTickList.Add(new Vector3D(DrawingManager.Stationierung + schachtRadius, gelaendehoehe, 0));
            // This point and the one before close the top at ground level from right to left. The
            // next point repeats the first sample so that the polyline ends where it began.
            koordTickList.Add(new Vector3D(DrawingManager.Stationierung - schachtRadius, gelaendehoehe, 0));
            koordTickList.Add(new Vector3D(koordTickList[0].X, koordTickList[0].Y, 0));  // geschlossne Form

            // sohlhoehe absenken
            correctedSohlhoehe = sohlhoehe - anpassung;

            // correctedSohlhoehe now holds the trough bottom, so the caller's connecting line
            // reaches the lowest point rather than the rim.
            return new PolylineDrawCall()
            {
                DefiningGeometry = koordTickList,
                Color = color,
                ZIndex = EZIndex.ForceForeground,

                Entity = versickerungselementDO,

            };
        }

    }
}
