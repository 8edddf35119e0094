/*
 * Draws an outlet node for the longitudinal section. It first takes the base node drawing calls,
 * then adds the outlet's shaft using the element's colour. The shaft is a vertical line from the
 * reference height down to the sole, plus an outline box between sole and ground, centred on the
 * current station.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    class AuslassDrawer : BaseKnotenDrawer
    {
        public override Type DrawsType => typeof(AuslassDO);

        public override DrawCalls Draw()
        {
            DrawCalls drawCalls = base.Draw();

            AuslassDO auslass = DrawingManager.CurrentElement as AuslassDO;
            // The colour is looked up for this element, and the same value is used for both the
            // line and the outline.
            return CreateSchacht(drawCalls, auslass, ColorSet.GetColor(EColorPurpose.ElemColor, auslass));
        }

        private DrawCalls CreateSchacht(DrawCalls drawCalls, AuslassDO auslass, System.Windows.Media.Color? color)
        {
            // When either Sohlhoehe0 or Gelaendehoehe0 has no value, nothing is added and only the
            // base calls are returned.
            if (!auslass.Sohlhoehe0.HasValue || !auslass.Gelaendehoehe0.HasValue)
            {
                return drawCalls;
            }

            double yPosSohle = AdjustHeight(auslass.Sohlhoehe);
            double yPosGelaende = AdjustHeight(auslass.Gelaendehoehe);

            // This vertical line sits at the station's x-position and runs from the adjusted
            // reference height to the sole.
            drawCalls.Add(new LineDrawCall()
            {
                Start = new Vector3D(DrawingManager.Stationierung, AdjustHeight(DrawingManager.Bezugshoehe), 0),
                End = new Vector3D(DrawingManager.Stationierung, yPosSohle, 0),
                Color = color,
                Entity = auslass,
            });

            // The box is one default node diameter wide. For example, a diameter of 2 puts its
            // sides at Stationierung - 1 and Stationierung + 1.
            double half = DrawingManager.DEFAULT_KNOTENDURCHMESSER / 2.0;
            // The path starts and ends at the sole centre, which closes the outline. It runs to
            // the left sole corner, up to the ground, across, and down to the right sole corner.
            drawCalls.Add(new PolylineDrawCall()
            {
                DefiningGeometry = new List<Vector3D>() { new Vector3D(DrawingManager.Stationierung, yPosSohle, 0),  new Vector3D(DrawingManager.Stationierung - half, yPosSohle, 0), new Vector3D(DrawingManager.Stationierung - half, yPosGelaende, 0), new Vector3D(DrawingManager.Stationierung + half, yPosGelaende, 0), new Vector3D(DrawingManager.Stationierung + half, yPosSohle, 0), new Vector3D(DrawingManager.Stationierung, yPosSohle, 0) },
                Color = color,
                ZIndex = EZIndex.ForceForeground,
                Entity = auslass,
            });

            return drawCalls;
        }
    }
}
