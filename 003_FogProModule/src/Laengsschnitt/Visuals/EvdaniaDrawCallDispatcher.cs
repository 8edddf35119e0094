using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FogProModule.Laengsschnitt.Export;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// Hands draw calls to the drawing adapters: SetupAndAddAdapter for each adapter first, then
    /// Draw for each block, then Finish. Within a block, calls forced to the background go first
    /// and calls forced to the foreground last.
    /// </summary>
    internal class EvdaniaDrawCallDispatcher
    {
        private readonly List<IEvdaniaLaengsschnittDrawingAdapter> _adapters = new List<IEvdaniaLaengsschnittDrawingAdapter>();

        public void SetupAndAddAdapter(IEvdaniaLaengsschnittDrawingAdapter adapter, ExtranSystem extranSystem, GipsLaengsschnittDO laengsschnitt, Rect extents)
        {
            adapter.Setup(extranSystem, laengsschnitt, extents);
            adapter.SetFont(TextDrawCall.FontName, TextDrawCall.TexthoehenFaktor);
            _adapters.Add(adapter);
        }

        public void Draw(DrawCalls drawCalls)
        {
            // OrderBy is stable, so calls of the same z-index keep their drawing order.
            var ordered = drawCalls.Where(dc => dc != null).OrderBy(dc => GetOrder(dc.ZIndex)).ToList();
            foreach (var adapter in _adapters)
            {
                foreach (var drawCall in ordered)
                {
                    Draw(adapter, drawCall);
                }
            }
        }

        public void Finish()
        {
            foreach (var adapter in _adapters)
            {
                adapter.Finish();
            }
        }

        private static int GetOrder(EZIndex zIndex)
        {
            switch (zIndex)
            {
                case EZIndex.ForceBackground:
                    return 0;
                case EZIndex.ForceForeground:
                    return 2;
                default:
                    return 1;
            }
        }

        private static void Draw(IEvdaniaLaengsschnittDrawingAdapter adapter, DrawCall drawCall)
        {
            switch (drawCall)
            {
                case LineDrawCall line:
                    adapter.DrawLine(line.Start, line.End, line.Color, line.LaengsschnittLinientyp, line.Thickness, line.Entity);
                    break;
                case PolylineDrawCall polyline:
                    adapter.DrawPolyline(polyline.DefiningGeometry, polyline.Color, polyline.LaengsschnittLinientyp, polyline.Entity);
                    break;
                case HatchDrawCall hatch:
                    adapter.DrawHatch(hatch.SchraffurTyp, hatch.DefiningGeometry, hatch.HatchColor, hatch.HatchColor);
                    break;
                case EllipseDrawCall ellipse:
                    adapter.DrawEllipsis(ellipse.Center.X, ellipse.Center.Y, ellipse.DurchmesserX, ellipse.DurchmesserY, ellipse.Color);
                    break;
                case TextDrawCall text:
                    adapter.DrawText(text.InsertionPoint, text.CenterPoint, text.Text, text.TextAngle, null);
                    break;
                case BoundTextDrawCall boundText:
                    // The text is the current value of the bound property, so the adapter can
                    // offer it for editing through the entity and property.
                    string content = boundText.PropertyInfo.GetValue(boundText.Entity)?.ToString();
                    adapter.DrawText(boundText.InsertionPoint, boundText.CenterPoint, content, boundText.TextAngle, null,
                        boundText.Entity, boundText.PropertyInfo, boundText.Width);
                    break;
            }
        }
    }
}
