using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FogProModule.Laengsschnitt.Visuals;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;
using netDxf;

namespace FogProModule.Laengsschnitt.Drawing
{
    /// <summary>
    /// Draws the column of row titles left of the table (one cell per table row, same heights) and
    /// the legends of the calculation runs and of the element colours.
    /// </summary>
    internal class DescriptionDrawer : BaseDrawer
    {
        private const string _unbekannterTitel = "???";

        private double _breite;

        /// <summary>
        /// Finds the width of the title column: the widest title plus the text padding on both
        /// sides.
        /// </summary>
        public void Measure()
        {
            InitSchriftbandColumnsIfEmpty();
            _breite = _schriftbandColumns.Select(spalte => MeasureText(GetTitel(spalte)).Width).DefaultIfEmpty(0.0).Max() + 2 * PaddingText;
        }

        public override DrawCalls Draw()
        {
            InitSchriftbandColumnsIfEmpty();
            var drawCalls = new DrawCalls();
            verticalCellOffset = 0;
            _currentRowIdx = 0;
            foreach (var spalte in _schriftbandColumns)
            {
                _currentCellHeight = GetScaledCellHeight(spalte);
                var zelle = new PolylineDrawCall
                {
                    DefiningGeometry = new List<Vector3D>
                    {
                        new Vector3D(0, verticalCellOffset, 0),
                        new Vector3D(0, verticalCellOffset + _currentCellHeight, 0),
                        new Vector3D(_breite, verticalCellOffset + _currentCellHeight, 0),
                        new Vector3D(_breite, verticalCellOffset, 0),
                        new Vector3D(0, verticalCellOffset, 0),
                    },
                };
                drawCalls.Add(zelle);

                string titel = GetTitel(spalte);
                Vector2 einfuegepunkt = OffsetTextInsertionPointVert(titel, ApplyLeftPadding(new Vector2(0, verticalCellOffset + _currentCellHeight / 2.0)));
                CreateText(drawCalls, einfuegepunkt, null, 0, titel);

                if (DrawingManager.Konfiguration.SchraffSchriftband)
                {
                    SchraffiereZeile(drawCalls, zelle);
                }
                _currentRowIdx++;
                verticalCellOffset += _currentCellHeight;
            }
            return drawCalls;
        }

        /// <summary>
        /// Lines in the colours of the graph, each with its meaning: the water level of every
        /// calculation run that has a result database, the dry-weather level, and the kinds of
        /// element in the section that have a colour of their own. Rows run downwards from 0.
        /// </summary>
        public DrawCalls DrawLegenden()
        {
            var drawCalls = new DrawCalls();
            double zeilenhoehe = 1.5 * TextDrawCall.TexthoehenFaktor;
            double musterlaenge = 3.0 * TextDrawCall.TexthoehenFaktor;
            double y = 0.0;

            void Eintrag(Color? farbe, string text)
            {
                if (farbe.HasValue)
                {
                    drawCalls.Add(new LineDrawCall(new Vector3D(0, y, 0), new Vector3D(musterlaenge, y, 0)) { Color = farbe });
                }
                CreateText(drawCalls, OffsetTextInsertionPointVert(text, ApplyLeftPadding(new Vector2(musterlaenge, y))), null, 0, text);
                y -= zeilenhoehe;
            }

            var rechenlaeufe = DrawingManager.LaengsschnittWrapper.GetDefinedResultDBs().Where(rl => !string.IsNullOrEmpty(rl.Value)).ToList();
            if (rechenlaeufe.Any())
            {
                Eintrag(null, Resources.Rechenlauflegende);
                foreach (var rechenlauf in rechenlaeufe)
                {
                    Eintrag(DrawingManager.ColorSet.GetColor(EColorPurpose.Rechenlauf, null), $"{Resources.Wasserstand} {rechenlauf.Key}: {rechenlauf.Value}");
                }
                Eintrag(DrawingManager.ColorSet.GetColor(EColorPurpose.RechenlaufTrocken, null), Resources.WasserstandTrocken);
            }

            var elemente = DrawingManager.LaengsschnittWrapper.ElementRefs
                .Where(e => DrawingManager.ColorSet.GetColor(EColorPurpose.ElemColor, e).HasValue)
                .GroupBy(e => e.GetType())
                .Select(g => g.First())
                .ToList();
            if (elemente.Any())
            {
                Eintrag(null, Resources.Profillegende);
                foreach (var element in elemente)
                {
                    string name = DrawingManager.Katalog?.GetTabelle(element.GetType().Name)?.DisplayName ?? element.GetType().Name;
                    Eintrag(DrawingManager.ColorSet.GetColor(EColorPurpose.ElemColor, element), name);
                }
            }
            return drawCalls;
        }

        private void InitSchriftbandColumnsIfEmpty()
        {
            if (_schriftbandColumns == null || !_schriftbandColumns.Any())
            {
                InitSchriftbandColumns();
            }
        }

        /// <summary>
        /// The title of a row with its unit; without a configured title, the column's name.
        /// </summary>
        private string GetTitel(EEvdaniaLaengsschnittColumns spalte)
        {
            string titel = DrawingManager.ColumnAttributeHelper.GetTitleText(spalte, false);
            if (titel == _unbekannterTitel)
            {
                return spalte.ToString().Replace("e_", "").Replace('_', ' ');
            }
            string einheit = DrawingManager.ColumnAttributeHelper.GetUnitText(spalte);
            return einheit == _unbekannterTitel || string.IsNullOrEmpty(einheit) ? titel : $"{titel} [{einheit}]";
        }
    }
}
