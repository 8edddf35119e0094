using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// An ellipse around the centre in DefiningGeometry, e.g. the cross-section of a conduit that
    /// crosses the section; the diameters are in drawing units.
    /// </summary>
    internal class EllipseDrawCall : DrawCall
    {
        public EllipseDrawCall(Vector3D center, double durchmesserX, double durchmesserY)
        {
            DefiningGeometry = new List<Vector3D> { center };
            DurchmesserX = durchmesserX;
            DurchmesserY = durchmesserY;
        }

        public Vector3D Center => DefiningGeometry[0];

        public double DurchmesserX { get; }

        public double DurchmesserY { get; }

        /// <summary>
        /// Null leaves the colour to the drawing adapter.
        /// </summary>
        public Color? Color { get; set; }

        public override Rect GetExtents()
        {
            return new Rect(Center.X - DurchmesserX / 2.0, Center.Y - DurchmesserY / 2.0, DurchmesserX, DurchmesserY);
        }
    }
}
