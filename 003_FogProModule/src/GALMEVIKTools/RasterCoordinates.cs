/*
 * Column X and row Y of a raster cell, with row 0 at the grid's top edge.
 */
namespace FogProModule.GALMEVIKTools;
internal class RasterCoordinates
{
    public int X { get; set; }
    public int Y { get; set; }
}
