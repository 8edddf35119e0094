using FogProModule.Common.RasterProcessing;

namespace FogProModule.TopographischeAnalyse
{
    /// <summary>
    /// Eine Kachel des DGM: die Datei, ihre Rastereigenschaften und ihre Lage im Gesamtraster.
    /// </summary>
    internal class RasterTile
    {
        public string FileName { get; set; }

        public FogProRasterProperties Properties { get; set; }

        /// <summary>
        /// Column of the tile's first cell in the mosaic.
        /// </summary>
        public int PixelOffsetX { get; set; }

        /// <summary>
        /// Row of the tile's first cell in the mosaic; row 0 is the top edge.
        /// </summary>
        public int PixelOffsetY { get; set; }
    }
}
