// Stands in for ArcGIS.Core.Data.Raster.RasterPixelType of the ArcGIS Pro SDK: the cell value types, with the alias names 003 uses.
namespace ArcGIS.Core.Data.Raster
{
    public enum RasterPixelType
    {
        UBIT = 0,
        U2BIT = 1,
        U4BIT = 2,
        U8 = 3,
        S8 = 4,
        U16 = 5,
        S16 = 6,
        U32 = 7,
        S32 = 8,
        F32 = 9,
        F64 = 10,

        U8BIT = U8,
        S8BIT = S8,
        U16BIT = U16,
        S16BIT = S16,
        SHORT = S16,
        U32BIT = U32,
        S32BIT = S32,
        LONG = S32,
        F32BIT = F32,
        FLOAT = F32,
        F64BIT = F64,
        DOUBLE = F64,
    }
}
