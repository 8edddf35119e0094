/*
 * Draws a weir edge in the longitudinal section on top of the base edge drawing. GetWehrAttributes
 * reads the threshold height from the weir, and the crest height is that threshold plus
 * Geometrie1. A detailed drawing is used when the adjusted threshold lies at or above the front
 * sole and the crest lies at or below the front node's ground. In that case, Draw centres a
 * threshold of length Schwellenlaenge in the element and draws two blocks with their approach
 * lines: one from the crest up to ground level and one from the sole up to the threshold. In every
 * other case a single sole line is drawn from the front node to the back node.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Desktop.Framework.Contracts;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using FogProModule.Laengsschnitt.Visuals;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    internal class WehrDrawer : BaseKantenDrawer
    {
        public override Type DrawsType
        {
            get
            {
                return typeof(WehrDO);
            }
        }

        /// <summary>
        /// Zeichnet für ein Wehr die Längsschnitt-Visualisierung inklusive der Schwelle.
        /// </summary>
        /// <returns>Liste der zu zeichnenden Visualisierungselemente.</returns>
        public override DrawCalls Draw()
        {
            // Assumes the current element is a WehrDO. The weir lines are appended after the base
            // edge drawing.
            DrawCalls drawCalls = base.Draw();
            WehrDO evdaniaWehr = DrawingManager.CurrentElement as WehrDO;

            // Kronenhöhe/Schwellenhöhe aus den Wehrelement-Attributdaten abrufen.
            double kronenhoehe = 0;
            double schwellenHoehe = 0;
            // Fills both heights from the weir. For a null weir, both stay 0.
            GetWehrAttributes(evdaniaWehr, ref kronenhoehe, ref schwellenHoehe);

            // Knoten vorne und hinten für das Wehrkantenelement abrufen und Ordinate anpassen.
            KnotenDO kv = DrawingManager.KnotenVorneRef;
            KnotenDO kh = DrawingManager.KnotenHintenRef;
            // Every height goes through AdjustHeight, so the test and the coordinates below share
            // the same units.
            double sohlVorne = AdjustHeight(SohlhoeheVorne);
            double sohlHinten = AdjustHeight(SohlhoeheHinten);
            double schwellenhoeheAngepasst = AdjustHeight(schwellenHoehe);
            double wehrkrone = AdjustHeight(kronenhoehe);
            double gelaendehoeheKv = AdjustHeight(kv.Gelaendehoehe);

            // Wehrfarbe abrufen
            Color? color = this.ColorSet.GetColor(EColorPurpose.ElemColor, evdaniaWehr);


            // The detail needs the threshold not below the front sole and the crest not above the
            // front ground. The back node's heights take no part in this test.
            if (schwellenhoeheAngepasst >= sohlVorne && wehrkrone <= gelaendehoeheKv)
            {
                // Schwellenbreite
                double schwellenbreite = evdaniaWehr.Schwellenlaenge;
                // Schwellenlage mittig im Element ermitteln
                double schwellenMitte = (2 * DrawingManager.Stationierung + DrawingManager.ElementLaenge) / 2;
                // schwellenMitte equals Stationierung + ElementLaenge / 2. Example: station 100,
                // length 20 and Schwellenlaenge 4 give a middle of 110, a start of 108 and an end
                // of 112.
                double schwellenStart = schwellenMitte - schwellenbreite / 2;
                double schwellenEnde = schwellenStart + schwellenbreite;

                // Parameter neu
                double gelaendehoeheVorne = AdjustHeight(kv.Gelaendehoehe);
                double gelaendehoeheHinten = AdjustHeight(kh.Gelaendehoehe);
                // The ground line stays at the front ground height up to the threshold and slopes
                // to the back ground height only after it. The upper block spans from the crest up
                // to that front ground height.
                double schwellenunterkante = gelaendehoeheVorne;
                double sohlhoeheVorneOueb = wehrkrone;

                // Linien vorne
                drawCalls.Add(new LineDrawCall()
                {
                    Color = color,
                    Start = new Vector3D(DrawingManager.XKoordinateVorne, gelaendehoeheVorne, 0),
                    End = new Vector3D(schwellenStart, schwellenunterkante, 0),
                    Entity = evdaniaWehr,
                });
                // Starts at the threshold end at the front ground height and runs to the back
                // node's ground height.
                drawCalls.Add(new LineDrawCall()
                {
                    Color = color,
                    Start = new Vector3D(schwellenEnde, schwellenunterkante, 0),
                    End = new Vector3D(DrawingManager.XKoordinateHinten, gelaendehoeheHinten, 0),
                    Entity = evdaniaWehr,
                });

                // Schwelle
                drawCalls.Add(new PolylineDrawCall()
                {
                    Color = color,
                    DefiningGeometry = new List<Vector3D>
                    {
                        new Vector3D(schwellenStart, schwellenunterkante, 0),
                        new Vector3D(schwellenEnde, schwellenunterkante, 0),
                        new Vector3D(schwellenEnde, sohlhoeheVorneOueb, 0),
                        new Vector3D(schwellenStart, sohlhoeheVorneOueb, 0),
                        new Vector3D(schwellenStart, schwellenunterkante, 0)
                    },
                    Entity = evdaniaWehr,
                });

                // Parameter neu
                double sohlhoeheVorne = sohlVorne;
                double sohlhoeheHinten = sohlHinten;
                // The lower block runs from the front sole up to the adjusted threshold, which the
                // test keeps at or above the sole. The open gap between the blocks runs from the
                // threshold to the crest.
                double schwellenunterkanteSohle = sohlhoeheVorne;
                double schwellenoberkanteSohle = schwellenhoeheAngepasst;

                // Linien vorne
                drawCalls.Add(new LineDrawCall()
                {
                    Color = color,
                    Start = new Vector3D(DrawingManager.XKoordinateVorne, sohlhoeheVorne, 0),
                    End = new Vector3D(schwellenStart, schwellenunterkanteSohle, 0),
                    Entity = evdaniaWehr,
                });
                drawCalls.Add(new LineDrawCall()
                {
                    Color = color,
                    Start = new Vector3D(schwellenEnde, schwellenunterkanteSohle, 0),
                    End = new Vector3D(DrawingManager.XKoordinateHinten, sohlhoeheHinten, 0),
                    Entity = evdaniaWehr,
                });

                // Schwelle
                drawCalls.Add(new PolylineDrawCall()
                {
                    Color = color,
                    DefiningGeometry = new List<Vector3D>
                    {
                        new Vector3D(schwellenStart, schwellenoberkanteSohle, 0),
                        new Vector3D(schwellenEnde, schwellenoberkanteSohle, 0),
                        new Vector3D(schwellenEnde, schwellenunterkanteSohle, 0),
                        new Vector3D(schwellenStart, schwellenunterkanteSohle, 0),
                        new Vector3D(schwellenStart, schwellenoberkanteSohle, 0)
                    },
                    Entity = evdaniaWehr,
                });

            }
            else
            {
                // Ohne Besonderheiten einfach nur Sohllinie zeichnen 

                double sohlhoeheVorne = AdjustHeight(SohlhoeheVorne);
                double sohlhoeheHinten = AdjustHeight(SohlhoeheHinten);
                double xVorne = DrawingManager.XKoordinateVorne;
                double xHinten = DrawingManager.XKoordinateHinten;

                // Without a drawable threshold, only the straight sole line between the x
                // positions of the front and back nodes is drawn.
                drawCalls.Add(new LineDrawCall()
                {
                    Color = color,
                    Start = new Vector3D(xVorne, sohlhoeheVorne, 0),
                    End = new Vector3D(xHinten, sohlhoeheHinten, 0),
                    Entity = evdaniaWehr,
                });
            }

            return drawCalls;
        }

        /// <summary>
        /// Ermittelt Kronenhöhe und Schwellenhöhe aus den Daten des übergebenen Wehrs.
        /// </summary>
        /// <param name="wehr"></param>
        /// <returns></returns>
        private bool GetWehrAttributes(WehrDO wehr, ref double kronenhoehe, ref double schwellenHoehe)
        {
            // Returns false and leaves both ref values unchanged when wehr is null.
            bool success = false;
            if (wehr != null)
            {
                // Example: Schwellenhoehe 52.0 and Geometrie1 0.8 give a crest of 52.8.
                success = true;
                // Geometrie wie im Querprofil (Schwellenhöhe + Geometrie1).
                kronenhoehe = wehr.Schwellenhoehe + wehr.Geometrie1;
                schwellenHoehe = wehr.Schwellenhoehe;                
            }
            return success;
        }


    }
}
