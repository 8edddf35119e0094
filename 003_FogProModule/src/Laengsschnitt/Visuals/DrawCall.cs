using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// One drawing request of the longitudinal section in section coordinates (x along the
    /// stationing, y the scaled height); its geometry is the list of defining points.
    /// </summary>
    internal abstract class DrawCall
    {
        /// <summary>
        /// Die Punkte, die das Element festlegen (Linie: Start und Ende, Polylinie: alle Stützpunkte, Text: Einfügepunkt)
        /// </summary>
        public List<Vector3D> DefiningGeometry { get; set; } = new List<Vector3D>();

        /// <summary>
        /// Zeichenreihenfolge gegenüber den anderen Elementen
        /// </summary>
        public EZIndex ZIndex { get; set; } = EZIndex.Unspecified;

        /// <summary>
        /// Transforms the defining points in the plane; Z is kept.
        /// </summary>
        public virtual void Transform(Transform transform)
        {
            for (int i = 0; i < DefiningGeometry.Count; i++)
            {
                var p = transform.Transform(new Point(DefiningGeometry[i].X, DefiningGeometry[i].Y));
                DefiningGeometry[i] = new Vector3D(p.X, p.Y, DefiningGeometry[i].Z);
            }
        }

        /// <summary>
        /// The area the call covers; an empty geometry gives Rect.Empty.
        /// </summary>
        public virtual Rect GetExtents()
        {
            Rect extents = Rect.Empty;
            foreach (var point in DefiningGeometry)
            {
                extents.Union(new Point(point.X, point.Y));
            }
            return extents;
        }
    }
}
