/*
 * Computes a pipe's full-flow velocity and discharge and writes both back onto the RohrDO. The
 * inputs are the profile height and width, the slope and the roughness. Missing geometry or slope
 * zeroes both results and sets an error instead. After Close, every CheckRohr call throws
 * ObjectDisposedException.
 */
using System;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Simulation;

namespace Evdania.Extran.Data.ExtranIO
{
    /// <summary>
    /// Hydraulic checks of single elements. CheckRohr computes the full-flow discharge and velocity
    /// of a pipe with the Prandtl-Colebrook formula (water at 10 °C).
    /// </summary>
    public class ExtranSimulationManager
    {
        /// <summary>
        /// Gravitational acceleration in m/s².
        /// </summary>
        private const double G = 9.81;
        /// <summary>
        /// Kinematic viscosity of water in m²/s.
        /// </summary>
        private const double KinematischeViskositaet = 1.31e-6;
        private bool _closed;

        public void CheckRohr(RohrDO rohr)
        {
            if (_closed)
            {
                throw new ObjectDisposedException(nameof(ExtranSimulationManager));
            }
            double hoehe = rohr.Geometrie1;
            double breite = rohr.GetProfilBreite() ?? 0;
            // Slope is given in percent, e.g. 0.5 becomes 0.005.
            double gefaelle = rohr.Gefaelle / 100;
            if (hoehe <= 0 || breite <= 0 || gefaelle <= 0)
            {
                rohr.DurchflussVollfuellung = 0;
                rohr.GeschwindigkeitVollfuellung = 0;
                rohr.SetError(RohrDO.ruleRohrQuerschnitt.HashCodeRule,
                    hoehe <= 0 || breite <= 0 ? "Querschnitt fehlt" : "Kein Gefälle: Vollfüllung nicht berechenbar");
                return;
            }

            // Circle: area and perimeter of the circle; other profiles as the enclosing rectangle.
            bool kreis = rohr.Profiltyp == EProfiltyp.kreisrund;
            double flaeche = kreis ? Math.PI * hoehe * hoehe / 4 : hoehe * breite;
            double umfang = kreis ? Math.PI * hoehe : 2 * (hoehe + breite);
            // Hydraulic diameter 4A/U. For a circle it equals the height. For h=1, b=0.5 it is
            // 4·0.5/3 ≈ 0.667.
            double d = 4 * flaeche / umfang;
            // Roughness in millimetres converted to metres.
            double kb = rohr.Rauhigkeit / 1000.0;
            double wurzel = Math.Sqrt(2 * G * d * gefaelle);
            double v = -2 * Math.Log10(2.51 * KinematischeViskositaet / (d * wurzel) + kb / (3.71 * d)) * wurzel;

            rohr.GeschwindigkeitVollfuellung = v;
            // Multiplying v·A by 1000 gives litres per second when lengths are in metres.
            rohr.DurchflussVollfuellung = v * flaeche * 1000.0;
        }

        public void Close()
        {
            _closed = true;
        }
    }
}
