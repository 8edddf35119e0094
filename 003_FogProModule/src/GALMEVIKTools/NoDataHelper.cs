/*
 * Reduces raster no-data values, which arrive as a single number, an array or something else, to
 * one number. GetNoDataValue starts from a default based on the pixel type and replaces it with a
 * numeric property value or the first numeric element of an array. GetDoubleNoDataValue does the
 * same as a double, falling back to double.MaxValue.
 */
using ArcGIS.Core.Data.Raster;
using FogProModule.Common.RasterProcessing;
using System;
using System.Data;

namespace FogProModule.GALMEVIKTools
{
    static class NoDataHelper
    {
        /// <summary>
        /// The pixel-type default is computed first, so an unsupported pixel type throws even when
        /// the properties carry a usable value.
        /// </summary>
        public static int GetNoDataValue(FogProRasterProperties rasterProperties)
        {
            //NOTE: Muehsam, raus zu finden, woher der Wert kommt. Wir brauchen aber den Nodata als zahl.
            int noDataValue = GetNoDataValueFromPixelType(rasterProperties.RasterPixelType);
            object noDataValueFromProperties = rasterProperties.NoDataValue;
            if (IsNumber(noDataValueFromProperties))
            {
                // Convert.ToInt32 rounds fractional values and throws OverflowException for values
                // outside the int range.
                noDataValue = Convert.ToInt32(noDataValueFromProperties);
            }
            else if (noDataValueFromProperties is Array noDataValueArray)
            {
                // An empty array, or one whose first element is not numeric, leaves the pixel-type
                // default in place.
                if (noDataValueArray.Length > 0)
                {
                    object firstNoDataValue = noDataValueArray.GetValue(0);
                    if (IsNumber(firstNoDataValue))
                    {
                        noDataValue = Convert.ToInt32(firstNoDataValue);
                    }
                }
            }

            return noDataValue;
        }

        private static int GetNoDataValueFromPixelType(RasterPixelType pixelType)
        {
            // Each default is the largest value of the pixel type, for example 255 for unsigned
            // 8-bit; any other pixel type throws.
            return pixelType switch
            {
                RasterPixelType.U8 => 255,
                RasterPixelType.U16 => 65535,
                RasterPixelType.S8 => 127,
                RasterPixelType.S16 => 32767,
                RasterPixelType.S32 => int.MaxValue,
                _ => throw new InRowChangingEventException($"Unsupported pixel type {pixelType}")
            };
        }

        /// <summary>
        /// True only for the built-in integer, floating-point and decimal types; null, strings and
        /// arrays give false.
        /// </summary>
        public static bool IsNumber(this object value)
        {
            return value is sbyte
                   || value is byte
                   || value is short
                   || value is ushort
                   || value is int
                   || value is uint
                   || value is long
                   || value is ulong
                   || value is float
                   || value is double
                   || value is decimal;
        }

        public static double GetDoubleNoDataValue(object noDataValue)
        {
            // double.MaxValue is returned when no numeric value can be found.
            double noDataValueFromProperties = double.MaxValue;
            if (IsNumber(noDataValue))
            {
                noDataValueFromProperties = Convert.ToDouble(noDataValue);
            }
            else if (noDataValue is Array noDataValueArray)
            {
                if (noDataValueArray.Length > 0)
                {
                    object firstNoDataValue = noDataValueArray.GetValue(0);
                    if (IsNumber(firstNoDataValue))
                    {
                        noDataValueFromProperties = Convert.ToDouble(firstNoDataValue);
                    }
                }
            }

            return noDataValueFromProperties;
        }
    }
}
