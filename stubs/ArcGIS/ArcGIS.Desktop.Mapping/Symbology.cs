// Stands in for the symbology helpers of the ArcGIS Pro SDK (ArcGIS.Desktop.Mapping.ColorFactory, SymbolFactory, GraduatedSymbolsRendererDefinition, ClassifyColorizerDefinition): colors, ramps, symbols, and class breaks computed from the data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;

namespace ArcGIS.Desktop.Mapping
{
    public enum ColorRampAlgorithm
    {
        CieLabAlgorithm,
        HsvAlgorithm,
        LabLChAlgorithm,
    }

    public enum SimpleLineStyle
    {
        Solid,
        Dash,
        Dot,
        Null,
    }

    public enum SimpleFillStyle
    {
        Solid,
        Null,
        Horizontal,
        Vertical,
        Cross,
    }

    public sealed class ColorFactory
    {
        private ColorFactory()
        {
        }

        public static ColorFactory Instance { get; } = new ColorFactory();

        public CIMColor RedRGB => CreateRGBColor(255, 0, 0);

        public CIMColor BlackRGB => CreateRGBColor(0, 0, 0);

        public CIMColor WhiteRGB => CreateRGBColor(255, 255, 255);

        /// <summary>An RGB color; alpha is the opacity in percent (100 = opaque).</summary>
        public CIMColor CreateRGBColor(double red, double green, double blue, double alpha = 100)
            => new CIMRGBColor { R = red, G = green, B = blue, Alpha = alpha };

        /// <summary>A continuous ramp from one color to the other.</summary>
        public CIMColorRamp ConstructColorRamp(ColorRampAlgorithm algorithm, CIMColor fromColor, CIMColor toColor)
            => new CIMLinearContinuousColorRamp { FromColor = fromColor, ToColor = toColor };

        /// <summary>Colors spread evenly along the ramp (a multipart ramp is walked part after part).</summary>
        public IList<CIMColor> GenerateColorsFromColorRamp(CIMColorRamp colorRamp, int count)
        {
            var colors = new List<CIMColor>();
            for (int i = 0; i < count; i++)
            {
                colors.Add(ColorAt(colorRamp, count == 1 ? 0 : (double)i / (count - 1)));
            }
            return colors;
        }

        internal CIMColor ColorAt(CIMColorRamp ramp, double t)
        {
            switch (ramp)
            {
                case CIMMultipartColorRamp multipart when multipart.ColorRamps != null && multipart.ColorRamps.Length > 0:
                    double scaled = t * multipart.ColorRamps.Length;
                    int part = Math.Min((int)scaled, multipart.ColorRamps.Length - 1);
                    return ColorAt(multipart.ColorRamps[part], scaled - part);
                case CIMLinearContinuousColorRamp linear:
                    // A from or to color that is not an RGB color, such as an HSV or CMYK color,
                    // becomes black or white in this stub. The SDK instead blends between the
                    // ramp's actual colors.
                    var from = linear.FromColor as CIMRGBColor ?? (CIMRGBColor)BlackRGB;
                    var to = linear.ToColor as CIMRGBColor ?? (CIMRGBColor)WhiteRGB;
                    return CreateRGBColor(Mix(from.R, to.R, t), Mix(from.G, to.G, t), Mix(from.B, to.B, t), Mix(from.Alpha, to.Alpha, t));
                // Any other ramp type, such as a polar, algorithmic or fixed ramp, gives a
                // black-to-white gray scale in this stub. The SDK takes its colors from the ramp
                // itself.
                default:
                    return CreateRGBColor(Mix(0, 255, t), Mix(0, 255, t), Mix(0, 255, t));
            }
        }

        private static double Mix(double a, double b, double t) => Math.Round(a + (b - a) * t);
    }

    public sealed class SymbolFactory
    {
        private SymbolFactory()
        {
        }

        public static SymbolFactory Instance { get; } = new SymbolFactory();

        /// <summary>
        /// Only SimpleLineStyle.Null is honored here, and it gives a fully transparent color. Dash
        /// and Dot give a plain stroke in this stub, unlike the SDK, which returns a dashed or
        /// dotted line.
        /// </summary>
        public CIMStroke ConstructStroke(CIMColor color, double width = 1, SimpleLineStyle lineStyle = SimpleLineStyle.Solid)
            => new CIMStroke { Color = lineStyle == SimpleLineStyle.Null ? ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0) : color, Width = width };

        /// <summary>
        /// Only SimpleFillStyle.Null is honored here, and it gives a fully transparent fill.
        /// Horizontal, Vertical and Cross give a solid fill in this stub, where the SDK builds a
        /// hatched fill in those styles.
        /// </summary>
        public CIMPolygonSymbol ConstructPolygonSymbol(CIMColor fillColor, SimpleFillStyle fillStyle = SimpleFillStyle.Solid, CIMStroke outline = null)
            => new CIMPolygonSymbol
            {
                FillColor = fillStyle == SimpleFillStyle.Null ? ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0) : fillColor,
                Outline = outline ?? ConstructStroke(ColorFactory.Instance.BlackRGB),
            };
    }

    public static class SymbolExtensionMethods
    {
        public static CIMSymbolReference MakeSymbolReference(this CIMSymbol symbol) => new CIMSymbolReference { Symbol = symbol };
    }

    /// <summary>How a renderer is made from a layer's data.</summary>
    public abstract class RendererDefinition
    {
        internal abstract CIMRenderer CreateRenderer(FeatureLayer layer);
    }

    public class GraduatedSymbolsRendererDefinition : RendererDefinition
    {
        public string ClassificationField { get; set; }

        public ClassificationMethod ClassificationMethod { get; set; } = ClassificationMethod.NaturalBreaks;

        public int BreakCount { get; set; } = 5;

        public double MinimumSymbolSize { get; set; } = 4;

        public double MaximumSymbolSize { get; set; } = 18;

        public CIMColorRamp ColorRamp { get; set; }

        /// <summary>Class breaks over the field's values, each drawn in its ramp color and a width growing from the minimum to the maximum symbol size.</summary>
        internal override CIMRenderer CreateRenderer(FeatureLayer layer)
        {
            var values = new List<double>();
            using (var cursor = layer.GetFeatureClass().Search())
            {
                while (cursor.MoveNext())
                {
                    var value = cursor.Current[ClassificationField];
                    if (!(value is DBNull) && value != null)
                    {
                        values.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
                }
            }
            var bounds = ClassBreaks.Compute(values, BreakCount, ClassificationMethod);
            var colors = ColorFactory.Instance.GenerateColorsFromColorRamp(ColorRamp ?? ColorFactory.Instance.ConstructColorRamp(ColorRampAlgorithm.CieLabAlgorithm, ColorFactory.Instance.WhiteRGB, ColorFactory.Instance.BlackRGB), Math.Max(bounds.Count, 1));
            return new CIMClassBreaksRenderer
            {
                Field = ClassificationField,
                ClassificationMethod = ClassificationMethod,
                MinimumBreak = values.Count > 0 ? values.Min() : 0,
                Breaks = bounds.Select((upper, i) => new CIMClassBreak
                {
                    UpperBound = upper,
                    Label = upper.ToString(CultureInfo.InvariantCulture),
                    Symbol = new CIMPolygonSymbol
                    {
                        FillColor = colors[i],
                        Outline = SymbolFactory.Instance.ConstructStroke(colors[i], bounds.Count == 1 ? MinimumSymbolSize : MinimumSymbolSize + (MaximumSymbolSize - MinimumSymbolSize) * i / (bounds.Count - 1)),
                    }.MakeSymbolReference(),
                }).ToArray(),
            };
        }
    }

    /// <summary>How a colorizer is made from a raster's values.</summary>
    public abstract class ColorizerDefinition
    {
        internal abstract CIMRasterColorizer CreateColorizer(RasterLayer layer);
    }

    public class ClassifyColorizerDefinition : ColorizerDefinition
    {
        public ClassifyColorizerDefinition(string field, int numClasses, ClassificationMethod classificationMethod, CIMColorRamp colorRamp)
        {
            Field = field;
            NumClasses = numClasses;
            ClassificationMethod = classificationMethod;
            ColorRamp = colorRamp;
        }

        public string Field { get; }

        public int NumClasses { get; }

        public ClassificationMethod ClassificationMethod { get; }

        public CIMColorRamp ColorRamp { get; }

        /// <summary>Class breaks over the cell values of the first band, colored along the ramp.</summary>
        internal override CIMRasterColorizer CreateColorizer(RasterLayer layer)
        {
            var values = new List<double>();
            var raster = layer.GetRaster();
            for (int x = 0; x < raster.GetWidth(); x++)
            {
                for (int y = 0; y < raster.GetHeight(); y++)
                {
                    var value = raster.GetPixelValue(0, x, y);
                    if (value != null)
                    {
                        values.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
                }
            }
            var bounds = ClassBreaks.Compute(values, NumClasses, ClassificationMethod);
            var colors = ColorFactory.Instance.GenerateColorsFromColorRamp(ColorRamp, Math.Max(bounds.Count, 1));
            return new CIMRasterClassifyColorizer
            {
                Field = Field,
                ClassificationMethod = ClassificationMethod,
                ClassBreaks = bounds.Select((upper, i) => new CIMRasterClassBreak { UpperBound = upper, Label = upper.ToString(CultureInfo.InvariantCulture), Color = colors[i] }).ToArray(),
            };
        }
    }

    /// <summary>The upper bounds of classes of values.</summary>
    internal static class ClassBreaks
    {
        public static List<double> Compute(List<double> values, int count, ClassificationMethod method)
        {
            var sorted = values.Where(v => !double.IsNaN(v)).OrderBy(v => v).ToList();
            if (sorted.Count == 0 || count < 1)
            {
                return new List<double>();
            }
            var distinct = sorted.Distinct().ToList();
            if (distinct.Count <= count)
            {
                return distinct;
            }
            List<double> bounds;
            switch (method)
            {
                case ClassificationMethod.Quantile:
                    bounds = Enumerable.Range(1, count).Select(i => sorted[Math.Min(sorted.Count - 1, (int)Math.Ceiling((double)i * sorted.Count / count) - 1)]).ToList();
                    break;
                case ClassificationMethod.NaturalBreaks:
                    bounds = Jenks(sorted, count);
                    break;
                default:
                    double min = sorted[0], width = (sorted[sorted.Count - 1] - min) / count;
                    bounds = Enumerable.Range(1, count).Select(i => min + width * i).ToList();
                    break;
            }
            bounds[bounds.Count - 1] = sorted[sorted.Count - 1];
            return bounds.Distinct().ToList();
        }

        /// <summary>Jenks natural breaks (least squared deviation within classes) on at most 1000 evenly picked values.</summary>
        private static List<double> Jenks(List<double> sorted, int count)
        {
            var data = sorted.Count <= 1000 ? sorted : Enumerable.Range(0, 1000).Select(i => sorted[(int)((long)i * (sorted.Count - 1) / 999)]).ToList();
            int n = data.Count;
            var lower = new int[n + 1, count + 1];
            var cost = new double[n + 1, count + 1];
            for (int i = 0; i <= n; i++)
            {
                for (int j = 0; j <= count; j++)
                {
                    cost[i, j] = double.MaxValue;
                }
            }
            cost[0, 0] = 0;
            for (int end = 1; end <= n; end++)
            {
                double sum = 0, squares = 0;
                for (int start = end; start >= 1; start--)
                {
                    double v = data[start - 1];
                    sum += v;
                    squares += v * v;
                    int size = end - start + 1;
                    double deviation = squares - sum * sum / size;
                    for (int j = 1; j <= count; j++)
                    {
                        if (cost[start - 1, j - 1] < double.MaxValue && cost[start - 1, j - 1] + deviation < cost[end, j])
                        {
                            cost[end, j] = cost[start - 1, j - 1] + deviation;
                            lower[end, j] = start;
                        }
                    }
                }
            }
            var bounds = new List<double>();
            int k = n;
            for (int j = count; j >= 1 && k > 0; j--)
            {
                bounds.Insert(0, data[k - 1]);
                k = lower[k, j] - 1;
            }
            return bounds;
        }
    }
}
