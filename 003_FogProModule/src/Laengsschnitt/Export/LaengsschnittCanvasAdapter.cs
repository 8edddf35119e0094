/*
 * Draws a longitudinal section onto the screen and measures texts for its layout, with one object
 * serving as both the drawing and the measuring adapter. Setup stores the extents and empties the
 * canvas. Each Draw method then adds one WPF shape or text element, and Finish sizes the canvas to
 * the extents. Setup must therefore run before any drawing, because every point passes through
 * ToCanvas, which reads the extents. SetFont affects only texts drawn after it, while measuring
 * uses the font passed in with each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Export
{
    /// <summary>
    /// Draws a longitudinal section onto a WPF canvas with shapes and texts. The section's
    /// coordinates run with y upwards; they are shown 1:1 with the top of the extents at the top
    /// of the canvas. A text's insertion point is its lower left corner; texts bound to a
    /// property of an element can be edited in place.
    /// </summary>
    public class LaengsschnittCanvasAdapter : IEvdaniaLaengsschnittDrawingAdapter, IEvdaniaLaengsschnittMeasureAdapter
    {
        private readonly Canvas _canvas;
        /// <summary>
        /// Until Setup runs, this is the zero rectangle, so ToCanvas only flips y about 0.
        /// </summary>
        private Rect _extents;
        private FontFamily _fontFamily = new FontFamily("Arial");
        /// <summary>
        /// Font size in drawing units, applied to every text element drawn afterwards.
        /// </summary>
        private double _fontSize = 2.5;

        public LaengsschnittCanvasAdapter(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// Returns this same instance, so measuring and drawing share one object.
        /// </summary>
        public IEvdaniaLaengsschnittMeasureAdapter MeasureAdapter => this;

        public string DisplayName => "Bildschirm";

        public bool IsDefault => true;

        public void Setup(ExtranSystem extranSystem, GipsLaengsschnittDO laengsschnitt, Rect laengsschnittExtents)
        {
            _extents = laengsschnittExtents;
            // Drops the elements of an earlier drawing; without this, a redraw would be stacked on
            // top of the old one.
            _canvas.Children.Clear();
        }

        public void Finish()
        {
            // Because ToCanvas maps 1:1, the canvas needs exactly the size of the extents.
            _canvas.Width = _extents.Width;
            _canvas.Height = _extents.Height;
        }

        public void SetFont(string fontFamily, double textHoehenFaktor)
        {
            _fontFamily = new FontFamily(fontFamily ?? "Arial");
            // A factor of zero or less keeps the previous size; for example, 0 leaves 2.5.
            _fontSize = textHoehenFaktor > 0 ? textHoehenFaktor : _fontSize;
        }

        public void DrawLine(Vector3D start, Vector3D end, Color? color, EEvdaniaLaengsschnittLinientyp? lineType, int thickness,
            EvdaniaObjektDO entity = null, PropertyInfo info = null)
        {
            Point a = ToCanvas(start);
            Point b = ToCanvas(end);
            var line = new Line { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, StrokeThickness = thickness, ToolTip = entity?.Name };
            Style(line, color, lineType);
            _canvas.Children.Add(line);
        }

        public void DrawPolyline(IEnumerable<Vector3D> vertices, Color? strokeColor, EEvdaniaLaengsschnittLinientyp? lineType,
            EvdaniaObjektDO entity = null)
        {
            var polyline = new Polyline { Points = new PointCollection(vertices.Select(ToCanvas)), StrokeThickness = 1, ToolTip = entity?.Name };
            Style(polyline, strokeColor, lineType);
            _canvas.Children.Add(polyline);
        }

        public void DrawText(Vector3D insertionPoint, Vector3D? centerPoint, string textContent, int textAngle, Color? color,
            EvdaniaObjektDO entity = null, PropertyInfo propertyInfo = null, double? width = null)
        {
            FrameworkElement text;
            // Only a writable property of an element becomes an editable TextBox, which shows the
            // bound property value rather than textContent. Every other text is a read-only
            // TextBlock.
            if (entity != null && propertyInfo != null && propertyInfo.CanWrite)
            {
                var box = new TextBox { BorderThickness = new Thickness(0), Background = Brushes.Transparent, Padding = new Thickness(0) };
                // With LostFocus, the property is written once when the box loses focus, not on
                // every keystroke.
                box.SetBinding(TextBox.TextProperty, new Binding(nameof(PropertyProxy.Value))
                {
                    Source = new PropertyProxy(entity, propertyInfo),
                    Converter = new PropertyTypeConverter(propertyInfo.PropertyType),
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                });
                text = box;
            }
            else
            {
                text = new TextBlock { Text = textContent };
            }
            TextElement.SetFontFamily(text, _fontFamily);
            TextElement.SetFontSize(text, _fontSize);
            TextElement.SetForeground(text, new SolidColorBrush(color ?? Colors.Black));
            // A null width compares as false, so a null or non-positive width leaves the text
            // without a maximum width.
            if (width > 0)
            {
                text.MaxWidth = width.Value;
            }

            // Turned about its lower left corner, counter-clockwise as the section counts angles.
            Point p = ToCanvas(insertionPoint);
            Canvas.SetLeft(text, p.X);
            // Canvas.Top positions the top edge, so one line height is subtracted to make the
            // insertion point the lower left corner. For example, size 2.5 with a line spacing of
            // 1.2 puts the top 3.0 above p.Y.
            Canvas.SetTop(text, p.Y - _fontSize * _fontFamily.LineSpacing);
            text.RenderTransformOrigin = new Point(0, 1);
            // The canvas y axis points down, so a positive WPF angle turns clockwise on screen,
            // and the section's angle is negated.
            text.RenderTransform = new RotateTransform(-textAngle);
            _canvas.Children.Add(text);
        }

        public void DrawHatch(EEvdaniaLaengsschnittSchraffurTyp schraffurTyp, List<Vector3D> vertices, Color strokeColor,
            Color hatchColor, EvdaniaObjektDO entity = null)
        {
            // Hatch type e_Keine draws nothing at all, not even the outline.
            if (schraffurTyp == EEvdaniaLaengsschnittSchraffurTyp.e_Keine)
            {
                return;
            }

            // A hatch shows its colour at half strength, a full area at its own.
            Color fill = schraffurTyp == EEvdaniaLaengsschnittSchraffurTyp.e_Schraffur ? Color.FromArgb((byte)(hatchColor.A / 2), hatchColor.R, hatchColor.G, hatchColor.B) : hatchColor;
            var polygon = new Polygon
            {
                Points = new PointCollection(vertices.Select(ToCanvas)),
                Fill = new SolidColorBrush(fill),
                Stroke = new SolidColorBrush(strokeColor),
                StrokeThickness = 0.5,
            };
            _canvas.Children.Add(polygon);
        }

        public void DrawEllipsis(double x, double y, double durchmesserX, double durchmesserY, Color? color)
        {
            Point center = ToCanvas(new Vector3D(x, y, 0));
            // The ellipse is stroked only, never filled, and its diameters need no scaling because
            // the mapping is 1:1.
            var ellipse = new Ellipse { Width = durchmesserX, Height = durchmesserY, Stroke = new SolidColorBrush(color ?? Colors.Black) };
            // Left and Top place the corner of the bounding box, so half of each diameter is
            // subtracted from the centre.
            Canvas.SetLeft(ellipse, center.X - durchmesserX / 2.0);
            Canvas.SetTop(ellipse, center.Y - durchmesserY / 2.0);
            _canvas.Children.Add(ellipse);
        }

        public Size MeasureText(string content, System.Drawing.Font font)
        {
            FormattedText text = Format(content, font);
            // Trailing spaces are counted in the width, so text that ends in blanks is not
            // measured short.
            return new Size(text.WidthIncludingTrailingWhitespace, text.Height);
        }

        public Size MeasureTextHeightWithFixedWidth(string content, double width, System.Drawing.Font font)
        {
            FormattedText text = Format(content, font);
            if (width > 0)
            {
                // MaxTextWidth makes the text wrap, so Height grows with the number of lines. The
                // given width is returned unchanged, including 0, where no wrapping is applied.
                text.MaxTextWidth = width;
            }
            return new Size(width, text.Height);
        }

        private static FormattedText Format(string content, System.Drawing.Font font)
        {
            // Null content is measured as an empty string, and font.Size is used unchanged as the
            // WPF em size, with 1.0 pixels per DIP.
            return new FormattedText(content ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(font.Name), font.Size, Brushes.Black, 1.0);
        }

        private Point ToCanvas(Vector3D point)
        {
            // For example, extents X=100, Y=50 and Height=20 map the point (110, 65) to (10, 5).
            return new Point(point.X - _extents.X, _extents.Y + _extents.Height - point.Y);
        }

        private static void Style(Shape shape, Color? color, EEvdaniaLaengsschnittLinientyp? lineType)
        {
            shape.Stroke = new SolidColorBrush(color ?? Colors.Black);
            // Only the background line type gets a 4-on, 2-off dash, measured in stroke
            // thicknesses; every other type stays solid.
            if (lineType == EEvdaniaLaengsschnittLinientyp.Hintergrund)
            {
                shape.StrokeDashArray = new DoubleCollection { 4, 2 };
            }
        }

        /// <summary>
        /// Shows a bound value as text and turns the edited text back into the property's type;
        /// an empty text clears a nullable property.
        /// </summary>
        private sealed class PropertyTypeConverter : IValueConverter
        {
            private readonly Type _propertyType;

            public PropertyTypeConverter(Type propertyType)
            {
                _propertyType = propertyType;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding's culture is used, so numbers appear with its decimal separator.
                return System.Convert.ToString(value, culture);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // For a nullable property this gives its underlying type, so an empty or
                // whitespace text becomes null instead of being converted.
                Type valueType = Nullable.GetUnderlyingType(_propertyType);
                if (valueType != null && string.IsNullOrWhiteSpace(value as string))
                {
                    return null;
                }
                return System.Convert.ChangeType(value, valueType ?? _propertyType, culture);
            }
        }
    }
}
