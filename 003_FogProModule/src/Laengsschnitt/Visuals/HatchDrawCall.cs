using System.Windows.Media;

namespace FogProModule.Laengsschnitt.Visuals
{
    /// <summary>
    /// A filled or hatched area bounded by the closed outline in DefiningGeometry.
    /// </summary>
    internal class HatchDrawCall : DrawCall
    {
        public EEvdaniaLaengsschnittSchraffurTyp SchraffurTyp { get; set; }

        /// <summary>
        /// Farbe der Füllung; auch der Umriss wird in ihr gezeichnet
        /// </summary>
        public Color HatchColor { get; set; }

        public HatchDrawCall()
        {
            // Hatches lie behind lines and texts.
            ZIndex = EZIndex.ForceBackground;
        }
    }
}
