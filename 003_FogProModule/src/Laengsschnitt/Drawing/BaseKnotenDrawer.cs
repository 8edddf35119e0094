using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Draws a node of the section. A node without a drawer of its own (e.g. a manhole) is drawn
    /// as a shaft one node diameter wide from its bottom up to its cover, with a line down to the
    /// reference height.
    /// </summary>
    internal class BaseKnotenDrawer : BaseDrawer
    {
        /// <summary>
        /// The kind of node this drawer is for; the manager takes the first drawer whose type fits.
        /// </summary>
        public virtual Type DrawsType => typeof(KnotenDO);

        public override DrawCalls Draw()
        {
            var drawCalls = new DrawCalls();

            // Special nodes (outlets, infiltration elements) draw their body themselves.
            if (DrawsType == typeof(KnotenDO))
            {
                DrawSchacht(drawCalls, DrawingManager.CurrentElement as KnotenDO);
            }

            return drawCalls;
        }

        private void DrawSchacht(DrawCalls drawCalls, KnotenDO knoten)
        {
            double? deckel = knoten.GetDeckelhoehe();
            if (!knoten.Sohlhoehe0.HasValue || !deckel.HasValue)
            {
                return;
            }

            var color = ColorSet.GetColor(EColorPurpose.ElemColor, knoten);
            double x = DrawingManager.Stationierung;
            double yPosSohle = AdjustHeight(knoten.Sohlhoehe0.Value);
            double yPosDeckel = AdjustHeight(deckel.Value);
            double half = DrawingManager.DEFAULT_KNOTENDURCHMESSER / 2.0;

            drawCalls.Add(new LineDrawCall(new Vector3D(x, AdjustHeight(DrawingManager.Bezugshoehe), 0), new Vector3D(x, yPosSohle, 0))
            {
                Color = color,
                Entity = knoten,
            });
            drawCalls.Add(new PolylineDrawCall
            {
                DefiningGeometry = new List<Vector3D>
                {
                    new Vector3D(x - half, yPosSohle, 0),
                    new Vector3D(x - half, yPosDeckel, 0),
                    new Vector3D(x + half, yPosDeckel, 0),
                    new Vector3D(x + half, yPosSohle, 0),
                    new Vector3D(x - half, yPosSohle, 0),
                },
                Color = color,
                ZIndex = EZIndex.ForceForeground,
                Entity = knoten,
            });
        }
    }
}
