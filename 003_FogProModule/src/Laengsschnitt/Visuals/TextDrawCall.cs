using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// A fixed text with a single insertion point as its geometry.
    /// </summary>
    internal class TextDrawCall : DrawCall
    {
        /// <summary>
        /// Average character width in text heights, used to estimate the extents of a text.
        /// </summary>
        private const double _zeichenbreite = 0.6;

        /// <summary>
        /// Schriftart für die Beschriftung
        /// </summary>
        public static string FontName { get; set; }

        /// <summary>
        /// Texthöhe für die Beschriftung
        /// </summary>
        public static double TexthoehenFaktor { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Der Einfügepunkt / Die linke untere Ecke des Textes
        /// </summary>
        public Vector3D InsertionPoint
        {
            get => DefiningGeometry[0];
            set => DefiningGeometry[0] = value;
        }

        /// <summary>
        /// Der Mittelpunkt des Textes (oder null, wenn er nicht definiert ist)
        /// </summary>
        public Vector3D? CenterPoint { get; set; }

        /// <summary>
        /// Der Rotationswinkel in 90 °-Schritten
        /// </summary>
        public int TextAngle { get; set; }

        public TextDrawCall(string text, Vector3D insertionPoint, Vector3D? centerPoint, int textAngle = 0)
        {
            DefiningGeometry = new List<Vector3D>(1) { insertionPoint };
            Text = text;
            CenterPoint = centerPoint;
            TextAngle = textAngle;
        }

        /// <inheritdoc />
        public override void Transform(Transform transform)
        {
            base.Transform(transform);

            if (!CenterPoint.HasValue)
                return;

            var cp = transform.Transform(new Point(CenterPoint.Value.X, CenterPoint.Value.Y));
            CenterPoint = new Vector3D(cp.X, cp.Y, 0);
        }

        /// <summary>
        /// The estimated text box: it runs from the insertion point along the text direction and
        /// one text height across it (at 0° to the right and downwards, at 90° upwards and to the
        /// right).
        /// </summary>
        public override Rect GetExtents()
        {
            double length = (Text?.Length ?? 0) * TexthoehenFaktor * _zeichenbreite;
            double angle = TextAngle * Math.PI / 180.0;
            var along = new Vector(Math.Cos(angle), Math.Sin(angle));
            var across = new Vector(Math.Sin(angle), -Math.Cos(angle));
            var start = new Point(InsertionPoint.X, InsertionPoint.Y);
            Rect extents = new Rect(start, start + along * length);
            extents.Union(start + across * TexthoehenFaktor);
            extents.Union(start + along * length + across * TexthoehenFaktor);
            return extents;
        }
    }
}
