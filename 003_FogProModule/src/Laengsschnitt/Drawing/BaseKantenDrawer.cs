using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Draws an edge of the section: the water levels of the calculation runs for every edge, and
    /// for an edge without a drawer of its own also its bottom, its crown and the ground line
    /// between its nodes.
    /// </summary>
    internal class BaseKantenDrawer : BaseDrawer
    {
        /// <summary>
        /// The kind of edge this drawer is for; the manager takes the first drawer whose type fits.
        /// </summary>
        public virtual Type DrawsType => typeof(KanteDO);

        protected KanteDO Kante => DrawingManager.CurrentElement as KanteDO;

        /// <summary>
        /// Whether the edge's upper node is the front node in path order (the path may run
        /// against the edge's direction).
        /// </summary>
        private bool IsSchachtObenVorne => Kante.SchachtObenRef == DrawingManager.KnotenVorneRef;

        /// <summary>
        /// Bottom height at the front node in path order.
        /// </summary>
        protected double SohlhoeheVorne => Kante.GetRohrSohle(IsSchachtObenVorne);

        /// <summary>
        /// Bottom height at the back node in path order.
        /// </summary>
        protected double SohlhoeheHinten => Kante.GetRohrSohle(!IsSchachtObenVorne);

        public override DrawCalls Draw()
        {
            var drawCalls = new DrawCalls();

            // Special edges (e.g. weirs) draw their body themselves.
            if (DrawsType == typeof(KanteDO))
            {
                DrawKante(drawCalls);
            }

            if (Kante is KanteProfilDO profil && profil.Geometry != null)
            {
                DrawKreuzendeKanten(drawCalls, profil);
            }

            DrawWasserstaende(drawCalls, EEvdaniaLaengsschnittColumns.WASSERSTANDOBEN, EColorPurpose.Rechenlauf);
            DrawWasserstaende(drawCalls, EEvdaniaLaengsschnittColumns.WASSERSTANDTROCKENOBEN, EColorPurpose.RechenlaufTrocken);

            return drawCalls;
        }

        private void DrawKante(DrawCalls drawCalls)
        {
            KanteDO kante = Kante;
            var color = ColorSet.GetColor(EColorPurpose.ElemColor, kante);
            double xVorne = DrawingManager.XKoordinateVorne;
            double xHinten = DrawingManager.XKoordinateHinten;

            drawCalls.Add(new LineDrawCall(new Vector3D(xVorne, AdjustHeight(SohlhoeheVorne), 0), new Vector3D(xHinten, AdjustHeight(SohlhoeheHinten), 0))
            {
                Color = color,
                Entity = kante,
            });

            // Crown: bottom plus profile height.
            if (kante is KanteProfilDO profil && profil.Geometrie1 > 0)
            {
                drawCalls.Add(new LineDrawCall(new Vector3D(xVorne, AdjustHeight(SohlhoeheVorne + profil.Geometrie1), 0), new Vector3D(xHinten, AdjustHeight(SohlhoeheHinten + profil.Geometrie1), 0))
                {
                    Color = color,
                    Entity = kante,
                });
            }

            KnotenDO vorne = DrawingManager.KnotenVorneRef;
            KnotenDO hinten = DrawingManager.KnotenHintenRef;
            if (vorne?.Gelaendehoehe0 != null && hinten?.Gelaendehoehe0 != null)
            {
                drawCalls.Add(new LineDrawCall(new Vector3D(xVorne, AdjustHeight(vorne.Gelaendehoehe0.Value), 0), new Vector3D(xHinten, AdjustHeight(hinten.Gelaendehoehe0.Value), 0))
                {
                    Color = ColorSet.GetColor(EColorPurpose.GelaendeVerbindung, kante),
                });
            }
        }

        /// <summary>
        /// Conduits crossing this one are drawn as their cross-section (an ellipse as wide and high
        /// as their profile) at the crossing's station, standing on their invert interpolated at
        /// the point where they cross. Conduits without a profile are left out.
        /// </summary>
        private void DrawKreuzendeKanten(DrawCalls drawCalls, KanteProfilDO kante)
        {
            var finder = new CrossingKantenFinder(kante.EvdaniaSystem);
            foreach (CrossingKantenFinder.CrossingInfo crossing in finder.FindCrossings(kante, DrawingManager.ElementLaengeText))
            {
                KanteProfilDO kreuzend = crossing.KreuzendeKante;
                if (kreuzend.GetProfilBreite() is not double breite)
                {
                    continue;
                }

                // The fraction runs from the upper node; the path may run against the edge.
                double x = IsSchachtObenVorne
                    ? DrawingManager.XKoordinateVorne + crossing.NormierteLaengeBisSchnittpunkt * DrawingManager.ElementLaenge
                    : DrawingManager.XKoordinateHinten - crossing.NormierteLaengeBisSchnittpunkt * DrawingManager.ElementLaenge;
                // Where along the crossing conduit this one crosses it, to interpolate its invert;
                // the mean of its inverts where the crossing point is not found on it.
                double anteil = CrossingKantenFinder.CalcIntersectionPoint(kreuzend.Geometry, kante.Geometry, kreuzend.Geometry.Length, out double laengeBisSchnittpunkt)
                    ? laengeBisSchnittpunkt / kreuzend.Geometry.Length
                    : 0.5;
                double sohle = kreuzend.GetRohrSohle(true) + anteil * (kreuzend.GetRohrSohle(false) - kreuzend.GetRohrSohle(true));

                drawCalls.Add(new EllipseDrawCall(new Vector3D(x, AdjustHeight(sohle + kreuzend.Geometrie1 / 2.0), 0),
                    breite * DrawingManager.ElemScale, kreuzend.Geometrie1 * DrawingManager.Hoehenfaktor)
                {
                    Color = ColorSet.GetColor(EColorPurpose.ElemColor, kreuzend),
                });
            }
        }

        /// <summary>
        /// One line per calculation run from the water level at the front node to that at the
        /// back node. Runs without a level at both nodes draw nothing, nor do levels at or below
        /// the reference height (the placeholders of missing dry-weather levels).
        /// </summary>
        private void DrawWasserstaende(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns spalte, EColorPurpose farbe)
        {
            KnotenDO vorne = DrawingManager.KnotenVorneRef;
            KnotenDO hinten = DrawingManager.KnotenHintenRef;
            if (vorne == null || hinten == null)
            {
                return;
            }

            Dictionary<int, double> wasserstaendeVorne = DrawingManager.ResultsManager.GetWasserstaendeAll(vorne, spalte);
            Dictionary<int, double> wasserstaendeHinten = DrawingManager.ResultsManager.GetWasserstaendeAll(hinten, spalte);
            foreach (var wasserstandVorne in wasserstaendeVorne)
            {
                if (!wasserstaendeHinten.TryGetValue(wasserstandVorne.Key, out double wasserstandHinten)
                    || wasserstandVorne.Value <= DrawingManager.Bezugshoehe || wasserstandHinten <= DrawingManager.Bezugshoehe)
                {
                    continue;
                }

                drawCalls.Add(new LineDrawCall(
                    new Vector3D(DrawingManager.XKoordinateVorne, AdjustHeight(wasserstandVorne.Value), 0),
                    new Vector3D(DrawingManager.XKoordinateHinten, AdjustHeight(wasserstandHinten), 0))
                {
                    Color = ColorSet.GetColor(farbe, Kante),
                    Entity = Kante,
                });
            }
        }
    }
}
