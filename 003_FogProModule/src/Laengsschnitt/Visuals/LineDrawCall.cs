using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// A straight line from Start to End, optionally tied to the element it shows.
    /// </summary>
    internal class LineDrawCall : DrawCall
    {
        public LineDrawCall()
        {
            DefiningGeometry = new List<Vector3D>(2) { new Vector3D(), new Vector3D() };
        }

        public LineDrawCall(Vector3D start, Vector3D end) : this()
        {
            Start = start;
            End = end;
        }

        public Vector3D Start
        {
            get => DefiningGeometry[0];
            set => DefiningGeometry[0] = value;
        }

        public Vector3D End
        {
            get => DefiningGeometry[1];
            set => DefiningGeometry[1] = value;
        }

        /// <summary>
        /// Null leaves the colour to the drawing adapter.
        /// </summary>
        public Color? Color { get; set; }

        /// <summary>
        /// Linienstärke
        /// </summary>
        public int Thickness { get; set; } = 1;

        /// <summary>
        /// Null leaves the line type to the drawing adapter.
        /// </summary>
        public EEvdaniaLaengsschnittLinientyp? LaengsschnittLinientyp { get; set; }

        /// <summary>
        /// Das Element, das die Linie darstellt
        /// </summary>
        public EvdaniaObjektDO Entity { get; set; }
    }
}
