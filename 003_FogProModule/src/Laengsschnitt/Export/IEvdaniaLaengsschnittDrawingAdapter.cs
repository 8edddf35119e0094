/*
 * Defines the output side of Laengsschnitt drawing, where a measure adapter sizes text and a
 * drawing adapter takes lines, polylines, text, hatches and ellipses. Most drawing calls can carry
 * the source object, and sometimes its property, that the drawn item comes from.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Export
{
    public interface IEvdaniaLaengsschnittMeasureAdapter
    {
        /// <summary>
        /// Returns a WPF Size for text measured in a System.Drawing font, so the two drawing
        /// libraries meet here.
        /// </summary>
        Size MeasureText(string content, System.Drawing.Font font);

        /// <summary>
        /// The caller fixes the width, so for given content the height is the part of the result
        /// that varies.
        /// </summary>
        Size MeasureTextHeightWithFixedWidth(string content, double width, System.Drawing.Font font);
    }

    public interface IEvdaniaLaengsschnittDrawingAdapter
    {
        IEvdaniaLaengsschnittMeasureAdapter MeasureAdapter { get; }

        string DisplayName { get; }

        bool IsDefault { get; }

        /// <summary>
        /// Takes the Extran system, the Laengsschnitt object and a Rect of its extents in one setup
        /// step.
        /// </summary>
        void Setup(ExtranSystem extranSystem, GipsLaengsschnittDO laengsschnitt, Rect laengsschnittExtents);

        void Finish();

        /// <summary>
        /// Color and line type are nullable, so a caller can leave them unset; entity and info
        /// default to null when no source object or property is linked.
        /// </summary>
        void DrawLine(Vector3D start, Vector3D end, Color? color, EEvdaniaLaengsschnittLinientyp? lineType, int thickness,
            EvdaniaObjektDO entity = null, System.Reflection.PropertyInfo info = null);

        void DrawPolyline(IEnumerable<Vector3D> vertices, Color? strokeColor, EEvdaniaLaengsschnittLinientyp? lineType,
            EvdaniaObjektDO entity = null);

        /// <summary>
        /// centerPoint and width are optional, unlike insertionPoint, and the angle is a whole
        /// number.
        /// </summary>
        void DrawText(Vector3D insertionPoint, Vector3D? centerPoint, string textContent, int textAngle, Color? color,
            EvdaniaObjektDO entity = null, PropertyInfo propertyInfo = null, double? width = null);

        /// <summary>
        /// Unlike the line calls, both colors here are required and the vertices must be a List.
        /// </summary>
        void DrawHatch(EEvdaniaLaengsschnittSchraffurTyp schraffurTyp, List<Vector3D> vertices, Color strokeColor,
            Color hatchColor, EvdaniaObjektDO entity = null);

        /// <summary>
        /// Position and both diameters are plain doubles rather than Vector3D values as in the
        /// other calls, and no source object can be linked.
        /// </summary>
        void DrawEllipsis(double x, double y, double durchmesserX, double durchmesserY, Color? color);

        void SetFont(string fontFamily, double textHoehenFaktor);
    }
}
