/*
 * Holds the cell heights of the longitudinal section's table rows.
 */
namespace FogProModule.Laengsschnitt.Drawing
{
    internal class LaengsschnittMeasurements
    {
        internal double SchachtCellHeight { get; set; }
        internal double RohrCellHeight { get; set; }
        internal double KommentarCellHeight { get; set; }

        /// <summary>
        /// Text height has no value of its own and follows the pipe cell height.
        /// </summary>
        internal double TextHeight => RohrCellHeight;
        internal double SchachtNameCellHeight { get; set; }
    }
}
