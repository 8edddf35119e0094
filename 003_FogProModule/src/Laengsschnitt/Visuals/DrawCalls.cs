using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// A block of draw calls (graph, table, description, scale, legend) that is measured and moved
    /// as a whole.
    /// </summary>
    internal class DrawCalls : List<DrawCall>
    {
        /// <summary>
        /// A new empty list on every call, so a caller may add to it.
        /// </summary>
        public static DrawCalls Empty => new DrawCalls();

        /// <summary>
        /// The union of the extents of all calls; an empty block has the extents 0,0,0,0.
        /// </summary>
        public Rect GetExtents()
        {
            return GetExtents(this);
        }

        public void Transform(Transform transform)
        {
            foreach (var drawCall in this)
            {
                drawCall.Transform(transform);
            }
        }

        /// <summary>
        /// Moves the block so that its extents begin at 0 on the chosen axes. A horizontal block
        /// (table, description, scale, legend) is placed by all of its calls; a graph
        /// (horizontal false) by its lines, polylines and hatches only, so labels that stand out
        /// of the drawing do not shift it against the table.
        /// </summary>
        public void TranslateToOrigin(bool horizontal, bool translateX, bool translateY)
        {
            Rect extents = horizontal ? GetExtents() : GetExtents(this.Where(dc => dc is not TextDrawCall && dc is not BoundTextDrawCall));
            Transform(new TranslateTransform(translateX ? -extents.X : 0.0, translateY ? -extents.Y : 0.0));
        }

        private static Rect GetExtents(IEnumerable<DrawCall> drawCalls)
        {
            Rect extents = Rect.Empty;
            foreach (var drawCall in drawCalls)
            {
                extents.Union(drawCall.GetExtents());
            }
            return extents.IsEmpty ? new Rect() : extents;
        }
    }
}
