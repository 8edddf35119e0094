using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Evdania.Extran.Data.DataObjects;


namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// Text label bound to a property of an entity, with a single insertion point as its geometry.
    /// </summary>
    internal class BoundTextDrawCall : DrawCall
    {
        /// <summary>
        /// Schriftart für die Beschriftung
        /// </summary>
        public static string FontName { get; set; }

        /// <summary>
        /// Textbreitenfaktor für die Beschriftung
        /// </summary>
        public static double TextWidthFactor { get; set; }

        /// <summary>
        /// Texthöhe für die Beschriftung
        /// </summary>
        public static double TexthoehenFaktor { get; set; }

        /// <summary>
        /// Der Einfügepunkt / Die linke untere Ecke des Textes
        /// </summary>
        public Vector3D InsertionPoint
        {
            // Relies on DefiningGeometry holding at least one point, which the constructor
            // ensures.
            get => DefiningGeometry[0];
            set => DefiningGeometry[0] = value;
        }

        /// <summary>
        /// Der Mittelpunkt des Textes (oder null wenn er gerade nicht definiert/berechnet werden kann, z.B. wenn das Label nicht voll auf die Zeichnung passt)
        /// </summary>
        public Vector3D? CenterPoint { get; set; }

        /// <summary>
        /// Der Rotationswinkel in 90 °-Schritten
        /// </summary>
        public int TextAngle { get; set; }

        /// <summary>
        /// Die Entität, die im Text dargestellt werden soll
        /// </summary>
        public EvdaniaObjektDO Entity { get; set; }

        /// <summary>
        /// Die Information des Properties, das zur Beschriftung verwendet werden soll
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Die Breite des Textes (oder null, falls sie nicht gesetzt wurde)
        /// </summary>
        public double? Width { get; set; }

        public BoundTextDrawCall(EvdaniaObjektDO entity, PropertyInfo info, Vector3D insertionPoint, Vector3D? centerPoint, int textAngle = 0)
        {
            // 1 x 3D-Koordinate für Einfügepunkt
            DefiningGeometry = new List<Vector3D>(1)
            {
                new Vector3D()
            };

            Entity = entity;
            PropertyInfo = info;
            InsertionPoint = insertionPoint;
            CenterPoint = centerPoint;
            TextAngle = textAngle;

            // Labels are forced to the foreground so other drawing elements do not cover them.
            ZIndex = EZIndex.ForceForeground;
        }

        /// <inheritdoc />
        public override void Transform(Transform transform)
        {
            base.Transform(transform);

            // An undefined center point stays undefined; only the defining geometry is transformed
            // then.
            if (!CenterPoint.HasValue)
                return;

            // Only X and Y are transformed; Z is set to 0 because the transform is
            // two-dimensional.
            var cp = transform.Transform(new System.Windows.Point(CenterPoint.Value.X, CenterPoint.Value.Y));
            CenterPoint = new Vector3D(cp.X, cp.Y, 0);
        }
    }
}
