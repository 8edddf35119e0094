using System.Windows.Media;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// A line through all points of DefiningGeometry, optionally tied to the element it shows.
    /// </summary>
    internal class PolylineDrawCall : DrawCall
    {
        /// <summary>
        /// Null leaves the colour to the drawing adapter.
        /// </summary>
        public Color? Color { get; set; }

        /// <summary>
        /// Null leaves the line type to the drawing adapter.
        /// </summary>
        public EEvdaniaLaengsschnittLinientyp? LaengsschnittLinientyp { get; set; }

        /// <summary>
        /// Das Element, das die Polylinie darstellt
        /// </summary>
        public EvdaniaObjektDO Entity { get; set; }
    }
}
