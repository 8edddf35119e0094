/*
 * Draws one horizontal line at the reference height, from x = 0 to the end of the section.
 */
using System.Linq;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Draws the reference height line of the graph over the whole length of the section.
    /// </summary>
    internal class BezugshoehenDrawer : BaseDrawer
    {
        public override DrawCalls Draw()
        {
            var drawCalls = new DrawCalls();
            // Adds up the lengths of all edges as the configuration measures them, then scales
            // them. For example, edges of 40 and 60 with ElemScale 2 give 200. With no edges the
            // line has zero length.
            double laenge = DrawingManager.LaengsschnittWrapper.KantenRefs
                .Sum(k => DrawingManager.GetElemLength(k, DrawingManager.Konfiguration)) * DrawingManager.ElemScale;
            // Passes through the same height adjustment as the node drawer's lines down to the
            // reference height, so the ends meet.
            double y = AdjustHeight(DrawingManager.Bezugshoehe);

            drawCalls.Add(new LineDrawCall(new Vector3D(0, y, 0), new Vector3D(laenge, y, 0))
            {
                Color = DrawingManager.ColorSet.GetColor(EColorPurpose.BezugshoehenVerbindung, null),
            });
            return drawCalls;
        }
    }
}
