using System;
using System.Collections.Generic;
using System.Windows.Media;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// The colours of the longitudinal section: one per purpose, and for the element colour one
    /// per kind of element. Null leaves the colour to the drawing adapter.
    /// </summary>
    internal class ColorSet
    {
        private readonly Dictionary<EColorPurpose, Color> _purposeColors = new Dictionary<EColorPurpose, Color>
        {
            { EColorPurpose.Rechenlauf, Colors.Blue },
            { EColorPurpose.RechenlaufTrocken, Colors.DeepSkyBlue },
            { EColorPurpose.GelaendeVerbindung, Colors.SaddleBrown },
            { EColorPurpose.DeckelhoehenVerbindung, Colors.Gray },
            { EColorPurpose.SchraffurWasserstand, Color.FromArgb(80, 0, 0, 255) },
            { EColorPurpose.SchraffurProfil, Colors.LightGray },
            { EColorPurpose.BezugshoehenVerbindung, Colors.Black },
        };

        private readonly Dictionary<Type, Color> _elementColors = new Dictionary<Type, Color>
        {
            { typeof(AuslassDO), Colors.DarkBlue },
            { typeof(VersickerungselementDO), Colors.DarkGreen },
            { typeof(WehrDO), Colors.DarkRed },
        };

        /// <summary>
        /// For the element colour the element's kind decides (its own type or the nearest base
        /// type listed); for every other purpose the purpose alone.
        /// </summary>
        public Color? GetColor(EColorPurpose purpose, EvdaniaObjektDO element)
        {
            if (purpose == EColorPurpose.ElemColor)
            {
                for (Type type = element?.GetType(); type != null; type = type.BaseType)
                {
                    if (_elementColors.TryGetValue(type, out Color elementColor))
                    {
                        return elementColor;
                    }
                }
                return null;
            }

            if (_purposeColors.TryGetValue(purpose, out Color color))
            {
                return color;
            }
            return null;
        }
    }
}
