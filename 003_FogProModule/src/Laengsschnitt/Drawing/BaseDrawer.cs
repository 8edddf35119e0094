/*
 * Draws the text band ("Schriftband") of a longitudinal section for one network element: a stack
 * of table cells, one per configured column, placed under the element's stationing range.
 * DrawTabelle resets the row state, then visits the columns in turn. For each column it sets the
 * cell height, outlines the cell, fills it with text and can shade it. Text comes from the
 * element, from its front and rear nodes ("Vorne"/"Hinten") and from simulation results via
 * DrawingManager. In MeasureMode the same pass also grows the shared cell heights in
 * DrawingManager.Measurements, so that a later pass can use the larger cells. Derived drawers add
 * their own geometry through the abstract Draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using FogProModule.Laengsschnitt.config;
using FogProModule.Laengsschnitt.Export;
using FogProModule.Laengsschnitt.Visuals;
using Evdania.Basestructures;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Simulation;
using Evdania.Gis.Base;
using netDxf;

using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;

namespace FogProModule.Laengsschnitt.Drawing;

/// <summary>
/// Base class for the element drawers. It holds per-pass row state (current row, cell height,
/// vertical offset), so one instance must not run two table passes at once.
/// </summary>
internal abstract class BaseDrawer
{
    /// <summary>
    /// Height of the row being drawn, scaled by _growBy. It is set by GetScaledCellHeight before
    /// the cell geometry and text positions are computed from it.
    /// </summary>
    protected double _currentCellHeight;
    public ColorSet ColorSet;
    /// <summary>
    /// Column order as drawn, bottom row first. InitSchriftbandColumns reverses the configured
    /// order before storing it here.
    /// </summary>
    protected List<EEvdaniaLaengsschnittColumns> _schriftbandColumns;
    /// <summary>
    /// Placeholder text for cells that have no value, or whose column does not apply to the element
    /// type.
    /// </summary>
    private const string _cellContentNA = "-";
    /// <summary>
    /// Zero-based index of the row being drawn. It decides which rows get shaded.
    /// </summary>
    protected int _currentRowIdx;
    /// <summary>
    /// Margin factor applied to every measured text size and cell height: 1.1 adds 10 percent.
    /// </summary>
    private const double _growBy = 1.1;
    /// <summary>
    /// Bottom Y of the current row. It starts at 0 and grows by each row's height, so rows stack
    /// upward.
    /// </summary>
    protected double verticalCellOffset;

    public ElementDrawerManager DrawingManager { get; set; }

    /// <summary>
    /// Static and shared by all drawers. It must be assigned before any MeasureText call, or
    /// measuring fails.
    /// </summary>
    public static IEvdaniaLaengsschnittMeasureAdapter MeasureAdapter { get; set; }

    /// <summary>
    /// Left padding for text, equal to the global text height factor.
    /// </summary>
    protected double PaddingText
    {
        get { return TextDrawCall.TexthoehenFaktor; }
    }

    /// <summary>
    /// Gap derived from the measured pipe row height times the text height factor. For example, a
    /// row height of 5 and a factor of 2 give 10.
    /// </summary>
    public double Spacing
    {
        get { return DrawingManager.Measurements.RohrCellHeight * TextDrawCall.TexthoehenFaktor; }
    }

    /// <summary>
    /// True for rows 0, 2, 4 and so on.
    /// </summary>
    protected bool IsEvenRow
    {
        get { return _currentRowIdx % 2 == 0; }
    }

    /// <summary>
    /// Shading follows even rows, so the first, third, fifth and later rows are filled.
    /// </summary>
    protected bool IsSchraffurRow
    {
        get { return this.IsEvenRow; }
    }

    public abstract DrawCalls Draw();

    /// <summary>
    /// Builds the column list from the configured entry string, or from the helper's defaults when
    /// that string is null or empty. Both lists are reversed, so the first configured entry is
    /// drawn last and ends up at the greatest vertical offset. When GetColumnList returns false,
    /// the list is kept as it was filled and is not reversed.
    /// </summary>
    protected void InitSchriftbandColumns()
    {
        _schriftbandColumns = new List<EEvdaniaLaengsschnittColumns>();
        if (!string.IsNullOrEmpty(DrawingManager.Konfiguration.SchriftbandEintraege))
        {
            if (EvdaniaLaengsschnittColumnHelper.GetColumnList(DrawingManager.Konfiguration.SchriftbandEintraege, _schriftbandColumns))
            {
                _schriftbandColumns.Reverse();
            }
        }
        else
        {
            _schriftbandColumns = EvdaniaLaengsschnittColumnHelper.GetDefaultEntries();
            _schriftbandColumns.Reverse();
        }
    }

    /// <summary>
    /// Entry point for the table. It must reset the offset and row index first, because both carry
    /// over from the previous call on the same instance.
    /// </summary>
    public DrawCalls DrawTabelle()
    {
        verticalCellOffset = 0;
        _currentRowIdx = 0;
        // The columns are loaded lazily, once per instance. An empty list triggers a reload on
        // every call.
        if (_schriftbandColumns == null || !_schriftbandColumns.Any())
        {
            InitSchriftbandColumns();
        }
        // Nodes get no table of their own. Node values are written at the edges of the adjacent
        // pipe cells.
        if (DrawingManager.CurrentElement is KnotenDO)
        {
            return DrawCalls.Empty;
        }
        var drawCalls = new DrawCalls();
        if (_schriftbandColumns != null)
        {
            foreach (var schriftbandCol in _schriftbandColumns)
            {
                DrawSchriftbandCol(drawCalls, schriftbandCol);
            }
        }
        return drawCalls;
    }

    /// <summary>
    /// Draws one row. The order matters: the height must be set before CreateCell and before the
    /// content uses it, and the offset may only advance after the content has been placed inside
    /// the current cell.
    /// </summary>
    private void DrawSchriftbandCol(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns schriftbandColumn)
    {
        _currentCellHeight = GetScaledCellHeight(schriftbandColumn);
        var polylineDrawCall = new PolylineDrawCall
        {
            DefiningGeometry = CreateCell(),
        };
        drawCalls.Add(polylineDrawCall);
        DrawSchriftbandColInternal(drawCalls, schriftbandColumn);
        if (DrawingManager.Konfiguration.SchraffSchriftband)
        {
            // Shading reuses the outline's corner points, so the fill covers exactly the cell.
            SchraffiereZeile(drawCalls, polylineDrawCall);
        }
        _currentRowIdx++;
        verticalCellOffset += _currentCellHeight;
    }

    /// <summary>
    /// Text is suppressed for elements shorter than the configured threshold. Measuring and the
    /// cell outline still run, because every caller checks this only after its measurement step.
    /// </summary>
    private bool HideColContent()
    {
        if (DrawingManager.ElementLaenge < DrawingManager.Konfiguration.LaengeTextVersteckt)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends the column to one content drawer by category: pipe values centered, flow times at the
    /// right edge, node values and water levels at the edges. A column that matches no category
    /// gets an outlined but empty cell.
    /// </summary>
    private void DrawSchriftbandColInternal(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns schriftbandColumn)
    {
        if (EvdaniaLaengsschnittColumnHelper.IsRohrColumn(schriftbandColumn))
        {
            DrawKantenColContent(drawCalls, schriftbandColumn);
            return;
        }
        if (EvdaniaLaengsschnittColumnHelper.IsFliesszeitColumn(schriftbandColumn))
        {
            DrawFliesszeitColContent(drawCalls, schriftbandColumn);
            return;
        }
        if (EvdaniaLaengsschnittColumnHelper.IsSchachtColumn(schriftbandColumn))
        {
            DrawKnotenColContent(drawCalls, schriftbandColumn);
            return;
        }
        if (EvdaniaLaengsschnittColumnHelper.IsWasserstandsColumn(schriftbandColumn))
        {
            DrawWasserstandColContent(drawCalls, schriftbandColumn);
            return;
        }
    }

    /// <summary>
    /// Pipe columns are centered in the cell. The comment column is the exception: it is anchored
    /// near the lower left and is bound to the element's Kommentar property, so the exported text
    /// can wrap to the element length.
    /// </summary>
    private void DrawKantenColContent(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns spalte)
    {
        PropertyInfo infoDistRightElement;
        var textContent = GetKantenColText(spalte, out infoDistRightElement);
        var cellMidPoint = GetCellMidPoint();
        Vector2 textInsertionPoint;
        if (spalte != EEvdaniaLaengsschnittColumns.e_Kommentar)
        {
            // Centering shifts the midpoint left by half the measured width and up by half the
            // height.
            textInsertionPoint = OffsetTextInsertionPointHorzVert(textContent, cellMidPoint);
        }
        else
        {
            var lowerLeftPoint = GetCellLowerLeftPoint();
            // The comment is placed 1 unit right of the cell's left edge and at the measured
            // comment height plus 1 above its bottom.
            textInsertionPoint = new Vector2(lowerLeftPoint.X + 1, lowerLeftPoint.Y + DrawingManager.Measurements.KommentarCellHeight + 1);
        }

        // During measuring, the shared row heights only grow, to the largest value seen. The
        // comment height is measured with the text wrapped to the element length, so long comments
        // add lines instead of width.
        if (DrawingManager.MeasureMode)
        {
            if (spalte != EEvdaniaLaengsschnittColumns.e_Kommentar)
            {
                DrawingManager.Measurements.RohrCellHeight = Math.Max(MeasureText(textContent).Height, DrawingManager.Measurements.RohrCellHeight);
            }
            else
            {
                DrawingManager.Measurements.KommentarCellHeight = Math.Max(MeasureTextHeightWithFixedWidth(textContent, DrawingManager.ElementLaenge).Height, DrawingManager.Measurements.KommentarCellHeight);
            }
        }

        if (HideColContent())
        {
            return;
        }

        CreateText(drawCalls, textInsertionPoint, cellMidPoint, 0, textContent, DrawingManager.CurrentElement, infoDistRightElement);
    }

    /// <summary>
    /// Returns the display text of a pipe column for the current element. The cast below assumes
    /// that the current element is a KanteDO, since DrawTabelle only excludes KnotenDO. propInfo
    /// stays null except for the comment column.
    /// </summary>
    private string GetKantenColText(EEvdaniaLaengsschnittColumns spalte, out PropertyInfo propInfo)
    {
        propInfo = null;
        if (this.IsSkipColumn(spalte, DrawingManager.CurrentElement.GetType()))
        {
            return _cellContentNA;
        }
        // The number of decimals comes from the column's attribute, which gives an "N" format such
        // as N2.
        var decPlaces = DrawingManager.ColumnAttributeHelper.GetDigits(spalte);
        var format = GetFloatingPointFormatString(decPlaces);
        KanteDO kante = (KanteDO)DrawingManager.CurrentElement;
        switch (spalte)
        {
            // Values per simulation run, keyed by run number. With no results the cell shows the
            // placeholder.
            case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum:
                var resultsSpiegelMin = DrawingManager.ResultsManager.GetRohrResults(kante, spalte);
                if (resultsSpiegelMin.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetColText(resultsSpiegelMin, format);
            case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Maximum:
                var resultsSpiegelMax = DrawingManager.ResultsManager.GetRohrResults(kante, spalte);
                if (resultsSpiegelMax.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetColText(resultsSpiegelMax, format);
            // Velocity at full flow, a property of the pipe rather than a simulation result.
            case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit:
                var rohrGeschwindigkeit = kante as RohrDO;
                if (rohrGeschwindigkeit == null || rohrGeschwindigkeit.GeschwindigkeitVollfuellung == null)
                {
                    return _cellContentNA;
                }
                return rohrGeschwindigkeit.GeschwindigkeitVollfuellung.Value.ToString(format);
            case EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss:
                RohrDO rohrDurchfluss = kante as RohrDO;
                if (rohrDurchfluss?.DurchflussVollfuellung == null)
                {
                    return _cellContentNA;
                }
                return rohrDurchfluss.DurchflussVollfuellung.Value.ToString(format);
            // The property check comes first: a pipe without a full-flow velocity shows "-" even
            // when simulation results exist.
            case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Max:
                var rohrGeschwindigkeitMax = kante as RohrDO;
                if (rohrGeschwindigkeitMax == null || rohrGeschwindigkeitMax.GeschwindigkeitVollfuellung == null)
                {
                    return _cellContentNA;
                }
                var resultsGeschwindigkeitMax = DrawingManager.ResultsManager.GetRohrResults(rohrGeschwindigkeitMax, spalte);
                if (resultsGeschwindigkeitMax.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetColText(resultsGeschwindigkeitMax, format);
            case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Min:
                var rohrGeschwindigkeitMin = kante as RohrDO;
                if (rohrGeschwindigkeitMin == null || rohrGeschwindigkeitMin.GeschwindigkeitVollfuellung == null)
                {
                    return _cellContentNA;
                }
                var resultsGeschwindigkeitMin = DrawingManager.ResultsManager.GetRohrResults(rohrGeschwindigkeitMin, spalte);
                if (resultsGeschwindigkeitMin.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetColText(resultsGeschwindigkeitMin, format);
            case EEvdaniaLaengsschnittColumns.e_Rauheit:
                RohrDO rohrRauheit = kante as RohrDO;
                if (rohrRauheit == null)
                {
                    return _cellContentNA;
                }
                return rohrRauheit.RauhigkeitAnzeigeMM.ToString(format);
            // The mean depth between ground and invert over both end nodes, not a mean elevation.
            // Example: front 105.0−100.0=5.0 and rear 104.0−101.0=3.0 give (5.0+3.0)/2 = 4.0.
            case EEvdaniaLaengsschnittColumns.e_Gelaendehoehe_Mitte:
                KnotenDO upstream = DrawingManager.KnotenVorneRef;
                KnotenDO downstream = DrawingManager.KnotenHintenRef;
                double? upGel = upstream.Gelaendehoehe0;
                double? downGel = downstream.Gelaendehoehe0;
                double? upSoh = upstream.Sohlhoehe0;
                double? downSoh = downstream.Sohlhoehe0;
                if (upGel == null || downGel == null || upSoh == null || downSoh == null)
                {
                    return _cellContentNA;
                }
                return ((upGel.Value - upSoh.Value + (downGel.Value - downSoh.Value)) / 2.0).ToString(format);
            // Same averaging as above with the cover height. Example: covers 106 and 104, inverts
            // 100 and 101, gives (6+3)/2 = 4.5.
            case EEvdaniaLaengsschnittColumns.e_Deckelhoehe_Mitte:
                KnotenDO knotenUpstream = DrawingManager.KnotenVorneRef;
                KnotenDO knotenDownStream = DrawingManager.KnotenHintenRef;
                double? upDeckel = knotenUpstream.GetDeckelhoehe();
                double? downDeckel = knotenDownStream.GetDeckelhoehe();
                double? upSohle = knotenUpstream.Sohlhoehe0;
                double? downSohle = knotenDownStream.Sohlhoehe0;
                if (upDeckel == null || downDeckel == null || upSohle == null || downSohle == null)
                {
                    return _cellContentNA;
                }
                return ((upDeckel.Value - upSohle.Value + (downDeckel.Value - downSohle.Value)) / 2.0).ToString(format);
            // Gefaelle is multiplied by 10 for per mille, so a value of 0.5 is shown as 5.
            case EEvdaniaLaengsschnittColumns.e_gefaelle_in_Promille:
                RohrDO rohrPromille = kante as RohrDO;
                if (rohrPromille == null)
                {
                    return _cellContentNA;
                }
                return (rohrPromille.Gefaelle * 10.0).ToString(format);
            case EEvdaniaLaengsschnittColumns.e_Gefaelle_in_Prozent:
                RohrDO rohrProzent = kante as RohrDO;
                if (rohrProzent == null)
                {
                    return _cellContentNA;
                }
                return rohrProzent.Gefaelle.ToString(format);
            // The slope is given as a ratio 1:n with n = 100 / Gefaelle. Example: 0.5 gives
            // "1:200".
            case EEvdaniaLaengsschnittColumns.e_Gefaelle_isoliert:
                RohrDO rohrVerhaeltnis = kante as RohrDO;
                if (rohrVerhaeltnis == null)
                {
                    return _cellContentNA;
                }
                var gefaelleVerhaeltnis = 1 / rohrVerhaeltnis.Gefaelle * 100;
                return "1:" + gefaelleVerhaeltnis.ToString(format);
            case EEvdaniaLaengsschnittColumns.e_Profilbeschreibung:
                RohrDO rohrProfil = kante as RohrDO;
                double? hoehe = rohrProfil?.GetProfilHoeheMM();
                if (hoehe == null)
                {
                    return _cellContentNA;
                }
                return GetProfilbeschreibung(rohrProfil, hoehe.Value);
            // The simulation length wins when configured. Otherwise the computed length is used if
            // present, with the simulation length as the fallback.
            case EEvdaniaLaengsschnittColumns.e_Rohrlaenge:
                RohrDO rohrFuerLaenge = kante as RohrDO;
                if (rohrFuerLaenge == null)
                {
                    return _cellContentNA;
                }
                double length = 0.0;
                if (DrawingManager.Konfiguration.UseRohrSimLaenge)
                {
                    length = rohrFuerLaenge.Laenge;
                }
                else if (rohrFuerLaenge.BerechneteLaenge != null)
                {
                    length = rohrFuerLaenge.BerechneteLaenge.Value;
                }
                else
                {
                    length = rohrFuerLaenge.Laenge;
                }
                return length.ToString(format);
            // Name and material are returned as stored. They are not checked for null here.
            // CreateText skips empty text without a bound property.
            case EEvdaniaLaengsschnittColumns.e_Haltungsbezeichnung:
                return kante.Name;
            case EEvdaniaLaengsschnittColumns.e_Strasse:
                var rohrStr = kante as RohrDO;
                if (rohrStr == null)
                {
                    return _cellContentNA;
                }
                return rohrStr.Strasse;
            case EEvdaniaLaengsschnittColumns.e_Material:
                return kante.Material;
            // The only pipe column that returns a property. It makes the text a bound draw call
            // tied to the element.
            case EEvdaniaLaengsschnittColumns.e_Kommentar:
                propInfo = typeof(KanteDO).GetProperty("Kommentar");
                return kante.Kommentar;
            default:
                return _cellContentNA;
        }
    }

    /// <summary>
    /// Draws node values at the cell edges: the front node at the lower left and, when lastElem is
    /// true, the rear node at the lower right. When the current edge is the last one, the method
    /// calls itself once with lastElem true, so the final node is labeled too. The recursion stops
    /// after one level, because the inner call has lastElem set.
    /// </summary>
    private void DrawKnotenColContent(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns spalte, bool lastElem = false)
    {
        Vector2 lowerLeftPoint = GetCellLowerLeftPoint();
        Vector2 lowerRightPoint = this.GetCellLowerRightPoint();
        KnotenDO kvorne = DrawingManager.KnotenVorneRef;
        KnotenDO khinten = DrawingManager.KnotenHintenRef;
        PropertyInfo info;
        // The text is fetched up front for the generic branch below. The name and invert branches
        // build their own strings.
        string text = GetKnotenColText(lastElem ? khinten : kvorne, spalte, out info);
        var decimalPlaces = DrawingManager.ColumnAttributeHelper.GetDigits(spalte);
        string strFormat = GetFloatingPointFormatString(decimalPlaces);
        double height = DrawingManager.Measurements.TextHeight;
        // The text is rotated 90 degrees, so the "Shifted" points sit one text height to the left,
        // which lets two vertical lines stand side by side. All points are lifted by the
        // configured text height above the cell bottom.
        Vector3D leftTextPointShifted = new Vector3D(lowerLeftPoint.X - height, lowerLeftPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        Vector3D leftTextPoint = new Vector3D(lowerLeftPoint.X, lowerLeftPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        Vector3D rightTextPointShifted = new Vector3D(lowerRightPoint.X - height, lowerRightPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        Vector3D rightTextPoint = new Vector3D(lowerRightPoint.X, lowerRightPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        if (spalte == EEvdaniaLaengsschnittColumns.e_Bezeichnung)
        {
            var bezeichnung = !lastElem ? kvorne.Name : khinten.Name;
            // The stationing is the element's start plus the global offset, and the rear node also
            // adds the element length. Example: 120 + 0 + 35.5 gives "155.50" with the culture's
            // separators, since "N" shows two decimals.
            var stationierung = !lastElem ? (DrawingManager.StationierungText + DrawingManager.StationierungOffset).ToString("N") : (DrawingManager.StationierungText + DrawingManager.StationierungOffset + DrawingManager.ElementLaengeText).ToString("N");
            if (DrawingManager.MeasureMode)
            {
                // Because the text is rotated, the measured width becomes the vertical extent, so
                // width feeds the row height here.
                DrawingManager.Measurements.SchachtNameCellHeight = Math.Max(MeasureText(bezeichnung).Width, DrawingManager.Measurements.SchachtNameCellHeight);
                DrawingManager.Measurements.SchachtNameCellHeight = Math.Max(MeasureText(stationierung).Width, DrawingManager.Measurements.SchachtNameCellHeight);
            }

            if (HideColContent())
            {
                return;
            }
            if (!lastElem)
            {
                drawCalls.Add(new TextDrawCall(bezeichnung, leftTextPointShifted, null, 90));
                drawCalls.Add(new TextDrawCall(stationierung, leftTextPoint, null, 90));
            }
            else
            {
                drawCalls.Add(new TextDrawCall(bezeichnung, rightTextPointShifted, null, 90));
                drawCalls.Add(new TextDrawCall(stationierung, rightTextPoint, null, 90));
            }

            if (DrawingManager.CurrentKanteIsLast && !lastElem)
            {
                DrawKnotenColContent(drawCalls, spalte, lastElem: true);
            }
        }
        else
        {
            if (spalte == EEvdaniaLaengsschnittColumns.e_Sohlhoehe)
            {
                KanteDO kante = DrawingManager.CurrentElement as KanteDO;
                // Decides which end's invert belongs to the front node. The left text always shows
                // the front node's invert and the right text the rear node's, whatever the flow
                // direction of the edge.
                var isSchachtObenEqualsVorne = kante.SchachtObenRef == DrawingManager.KnotenVorneRef;
                if (kante is KanteSohleDO)
                {
                    // For KanteSohleDO both inverts are bound to properties through reflection, so
                    // the drawn values stay tied to the element. The getters are read as double
                    // for display and for measuring.
                    var propSohleObenSchacht = isSchachtObenEqualsVorne ? typeof(KanteSohleDO).GetProperty("SohlhoeheObenOr0") : typeof(KanteSohleDO).GetProperty("SohlhoeheUntenOr0");
                    var propSohleAndererSchacht = !isSchachtObenEqualsVorne ? typeof(KanteSohleDO).GetProperty("SohlhoeheObenOr0") : typeof(KanteSohleDO).GetProperty("SohlhoeheUntenOr0");
                    var sohleVonSchacht = ((double)propSohleObenSchacht.GetValue(DrawingManager.CurrentElement)).ToString(strFormat);
                    var sohleVonAnderemSchacht = ((double)propSohleAndererSchacht.GetValue(DrawingManager.CurrentElement)).ToString(strFormat);
                    if (DrawingManager.MeasureMode)
                    {
                        DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(sohleVonSchacht).Width, DrawingManager.Measurements.SchachtCellHeight);
                        DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(sohleVonAnderemSchacht).Width, DrawingManager.Measurements.SchachtCellHeight);
                    }

                    if (HideColContent())
                    {
                        return;
                    }
                    var sohleSchachtDrawCall = new BoundTextDrawCall(DrawingManager.CurrentElement, propSohleObenSchacht, leftTextPoint, null, 90);
                    // The rear invert uses the shifted right point, so its rotated text ends at
                    // the right edge instead of starting past it.
                    var sohleAndererSchachtDrawCall = new BoundTextDrawCall(DrawingManager.CurrentElement, propSohleAndererSchacht, rightTextPointShifted, null, 90);
                    drawCalls.Add(sohleSchachtDrawCall);
                    drawCalls.Add(sohleAndererSchachtDrawCall);
                }
                else
                {
                    // For other edge types the inverts are plain text from GetRohrSohle, where the
                    // flag picks the upper or lower end. This path neither measures nor checks
                    // HideColContent.
                    var sohleObenSchacht = new TextDrawCall(kante.GetRohrSohle(isSchachtObenEqualsVorne).ToString(strFormat), leftTextPoint, null, 90);
                    var sohleAndereSchachtRohr = new TextDrawCall(kante.GetRohrSohle(!isSchachtObenEqualsVorne).ToString(strFormat), rightTextPointShifted, null, 90);
                    drawCalls.Add(sohleObenSchacht);
                    drawCalls.Add(sohleAndereSchachtRohr);
                }
            }
            else
            {
                var elementDO = DrawingManager.CurrentElement;
                if (elementDO == null)
                {
                    return;
                }

                // Cover and ground heights are bound to the node itself, so an edited node value
                // updates the label. Other columns keep the edge as entity, but info is null for
                // them, so CreateText draws plain text.
                if (spalte == EEvdaniaLaengsschnittColumns.e_Deckelhoehe || spalte == EEvdaniaLaengsschnittColumns.e_Gelaendehoehe)
                {
                    elementDO = lastElem ? khinten : kvorne;
                }

                if (DrawingManager.MeasureMode)
                {
                    DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(text).Width, DrawingManager.Measurements.SchachtCellHeight);
                }

                if (HideColContent())
                {
                    return;
                }

                if (!lastElem)
                {
                    CreateText(drawCalls, new Vector2(leftTextPoint.X, leftTextPoint.Y), null, 90, text, elementDO, info);
                }
                else
                {
                    CreateText(drawCalls, new Vector2(rightTextPoint.X, rightTextPoint.Y), null, 90, text, elementDO, info);
                }

                if (DrawingManager.CurrentKanteIsLast && !lastElem)
                {
                    DrawKnotenColContent(drawCalls, spalte, lastElem: true);
                }
            }
        }
    }

    /// <summary>
    /// Formats one node's value for a shaft column. The skip check tests the type of the current
    /// edge, not of the node. propInfo is set for cover and ground heights only when the node is a
    /// SchachtDO.
    /// </summary>
    private string GetKnotenColText(KnotenDO knoten, EEvdaniaLaengsschnittColumns spalte, out PropertyInfo propInfo)
    {
        propInfo = null;
        if (this.IsSkipColumn(spalte, DrawingManager.CurrentElement.GetType()))
        {
            return _cellContentNA;
        }
        var decPlaces = DrawingManager.ColumnAttributeHelper.GetDigits(spalte);
        var format = GetFloatingPointFormatString(decPlaces);
        switch (spalte)
        {
            case EEvdaniaLaengsschnittColumns.e_Bezeichnung:
                return knoten.Name;
            // Depth below ground. Example: 105.30 − 102.10 = 3.20 with N2. A missing value on
            // either side gives "-".
            case EEvdaniaLaengsschnittColumns.e_Einbautiefe_Gelaende:
                var gelaende = knoten.Gelaendehoehe0;
                if (gelaende == null)
                {
                    return _cellContentNA;
                }
                var sohle = knoten.Sohlhoehe0;
                if (sohle == null)
                {
                    return _cellContentNA;
                }
                return (gelaende.Value - sohle.Value).ToString(format);
            case EEvdaniaLaengsschnittColumns.e_Einbautiefe_Deckel:
                double? einbautiefe = knoten.GetEinbautiefeDeckel();
                if (einbautiefe != null)
                {
                    return einbautiefe.Value.ToString(format);
                }
                return _cellContentNA;
            case EEvdaniaLaengsschnittColumns.e_Deckelhoehe:
                var deckelhoehe = knoten.GetDeckelhoehe();
                if (knoten is SchachtDO)
                {
                    propInfo = typeof(SchachtDO).GetProperty("Deckelhoehe");
                }
                if (deckelhoehe != null)
                {
                    return deckelhoehe.Value.ToString(format);
                }
                return _cellContentNA;
            case EEvdaniaLaengsschnittColumns.e_Gelaendehoehe:
                var gelaendehoehe = knoten.Gelaendehoehe0;
                if (knoten is SchachtDO)
                {
                    propInfo = typeof(SchachtDO).GetProperty("Gelaendehoehe");
                }
                if (gelaendehoehe != null)
                {
                    return gelaendehoehe.Value.ToString(format);
                }
                return _cellContentNA;
            default:
                return _cellContentNA;
        }
    }

    /// <summary>
    /// Flow times are drawn only at the right edge, shifted one text height left and rotated 90
    /// degrees. An unsupported column yields null, and nothing is drawn for it.
    /// </summary>
    private void DrawFliesszeitColContent(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns spalte, bool lastElem = false)
    {
        Vector2 lowerRightPoint = GetCellLowerRightPoint();
        Vector3D insertPoint = new Vector3D(lowerRightPoint.X - DrawingManager.Measurements.TextHeight, lowerRightPoint.Y + DrawingManager.TextHoehenFaktor, 0.0);
        var textcontent = GetFliesszeitColText(spalte);
        if (DrawingManager.MeasureMode)
        {
            DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(textcontent).Width, DrawingManager.Measurements.SchachtCellHeight);
        }

        if (HideColContent())
        {
            return;
        }
        if (!string.IsNullOrEmpty(textcontent))
        {
            drawCalls.Add(new TextDrawCall(textcontent, insertPoint, default(Vector3D?), 90));
        }
    }

    /// <summary>
    /// Returns flow times per simulation run as hh:mm:ss, from the pipe results. Non-pipe edges
    /// show "-". Unmatched columns return null rather than the placeholder, which suppresses the
    /// text.
    /// </summary>
    private string GetFliesszeitColText(EEvdaniaLaengsschnittColumns spalte)
    {
        if (this.IsSkipColumn(spalte, DrawingManager.CurrentElement.GetType()))
        {
            return _cellContentNA;
        }
        KanteDO kante = (KanteDO)DrawingManager.CurrentElement;
        switch (spalte)
        {
            case EEvdaniaLaengsschnittColumns.e_Fliesszeit:
                var rohrFliesszeit = kante as RohrDO;
                if (rohrFliesszeit == null)
                {
                    return _cellContentNA;
                }
                var resultsFliesszeit = DrawingManager.ResultsManager.GetRohrResults(rohrFliesszeit, spalte);
                if (resultsFliesszeit.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetFliesszeitColText(resultsFliesszeit);
            case EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit:
                var rohrSchwerpunktsfliesszeit = kante as RohrDO;
                if (rohrSchwerpunktsfliesszeit == null)
                {
                    return _cellContentNA;
                }
                var resultsSchwerpunktsfliesszeit = DrawingManager.ResultsManager.GetRohrResults(rohrSchwerpunktsfliesszeit, spalte);
                if (resultsSchwerpunktsfliesszeit.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetFliesszeitColText(resultsSchwerpunktsfliesszeit);
            case EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit:
                var rohrSpitzenfliesszeit = kante as RohrDO;
                if (rohrSpitzenfliesszeit == null)
                {
                    return _cellContentNA;
                }
                var resultsSpitzenfliesszeit = DrawingManager.ResultsManager.GetRohrResults(rohrSpitzenfliesszeit, spalte);
                if (resultsSpitzenfliesszeit.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetFliesszeitColText(resultsSpitzenfliesszeit);
            case EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit:
                var rohrTrockenwetterfliesszeit = kante as RohrDO;
                if (rohrTrockenwetterfliesszeit == null)
                {
                    return _cellContentNA;
                }
                var resultsTrockenwetterfliesszeit = DrawingManager.ResultsManager.GetRohrResults(rohrTrockenwetterfliesszeit, spalte);
                if (resultsTrockenwetterfliesszeit.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetFliesszeitColText(resultsTrockenwetterfliesszeit);
            default:
                return null;
        }
    }

    /// <summary>
    /// Draws water levels for both end nodes on every edge: the front node at the lower left, the
    /// rear node shifted one text height left of the lower right. Unlike the shaft columns, this
    /// needs no extra call for the last edge.
    /// </summary>
    private void DrawWasserstandColContent(DrawCalls drawCalls, EEvdaniaLaengsschnittColumns spalte, bool lastElem = false)
    {
        Vector2 lowerLeftPoint = GetCellLowerLeftPoint();
        Vector2 lowerRightPoint = GetCellLowerRightPoint();
        KnotenDO kvorne = DrawingManager.KnotenVorneRef;
        KnotenDO khinten = DrawingManager.KnotenHintenRef;
        Vector3D insertPoint = new Vector3D(lowerLeftPoint.X, lowerLeftPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        Vector3D insertPointHinten = new Vector3D(lowerRightPoint.X - DrawingManager.Measurements.TextHeight, lowerRightPoint.Y + DrawingManager.Konfiguration.Texthoehe, 0.0);
        var textcontentVorne = GetWasserstandColText(kvorne, spalte);
        var textcontentHinten = GetWasserstandColText(khinten, spalte);
        if (DrawingManager.MeasureMode)
        {
            DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(textcontentHinten).Width, DrawingManager.Measurements.SchachtCellHeight);
            DrawingManager.Measurements.SchachtCellHeight = Math.Max(MeasureText(textcontentVorne).Width, DrawingManager.Measurements.SchachtCellHeight);
        }

        if (HideColContent())
        {
            return;
        }
        TextDrawCall textDrawCallVorne = new TextDrawCall(textcontentVorne, insertPoint, default(Vector3D?), 90);
        TextDrawCall textDrawCallHinten = new TextDrawCall(textcontentHinten, insertPointHinten, default(Vector3D?), 90);
        drawCalls.Add(textDrawCallVorne);
        drawCalls.Add(textDrawCallHinten);
    }

    /// <summary>
    /// All four water level columns share one lookup. GetWasserstaendeAll receives the column, so
    /// the column decides which level series is returned.
    /// </summary>
    private string GetWasserstandColText(KnotenDO knoten, EEvdaniaLaengsschnittColumns spalte)
    {
        if (this.IsSkipColumn(spalte, DrawingManager.CurrentElement.GetType()))
        {
            return _cellContentNA;
        }
        var decPlaces = DrawingManager.ColumnAttributeHelper.GetDigits(spalte);
        var format = GetFloatingPointFormatString(decPlaces);
        switch (spalte)
        {
            case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Maximum:
            case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Minimum:
            case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Maximum:
            case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Minimum:
                var wasserstaende = DrawingManager.ResultsManager.GetWasserstaendeAll(knoten, spalte);
                if (wasserstaende.Count == 0)
                {
                    return _cellContentNA;
                }
                return GetColText(wasserstaende, format);
            default:
                return _cellContentNA;
        }
    }

    /// <summary>
    /// Converts flow times in seconds to time text, either the maximum over all runs or one entry
    /// per run, joined by GetColText.
    /// </summary>
    private string GetFliesszeitColText(Dictionary<int, double> values)
    {
        // In maximum mode the largest value over all runs is shown, whether or not a run is
        // flagged for the text band.
        if (DrawingManager.LaengsschnittWrapper.UseMaximum)
        {
            return SecondsToTimeText(values.Values.Max());
        }

        var storage = new Dictionary<int, string>();
        foreach (KeyValuePair<int, double> kvp in values)
        {
            storage.Add(kvp.Key, SecondsToTimeText(kvp.Value));
        }
        return GetColText(storage);
    }

    /// <summary>
    /// Formats numeric per-run values with the given format. The result is either the maximum alone
    /// or the runs joined by GetColText.
    /// </summary>
    private string GetColText(Dictionary<int, double> values, string strDecimalFormat)
    {
        if (DrawingManager.LaengsschnittWrapper.UseMaximum)
        {
            return values.Values.Max().ToString(strDecimalFormat);
        }
        Dictionary<int, string> storage = new Dictionary<int, string>();
        foreach (KeyValuePair<int, double> kvp in values)
        {
            storage.Add(kvp.Key, kvp.Value.ToString(strDecimalFormat));
        }

        return GetColText(storage);
    }

    /// <summary>
    /// Joins the per-run texts in ascending run order, keeping only runs whose Schriftband flag is
    /// set. Example: {2:"1.20", 1:"1.10"} with both runs flagged gives "1.10 / 1.20", and with run
    /// 2 unflagged gives "1.10". Each key must exist in Rechenlaeufe after the cast to short.
    /// </summary>
    private string GetColText(Dictionary<int, string> values)
    {
        string[] matrixCellEntries = new string[values.Count];
        int count = 0;
        foreach (var key in values.Keys.OrderBy(i => i))
        {
            if (DrawingManager.LaengsschnittWrapper.Rechenlaeufe[(short)key].Schriftband)
            {
                matrixCellEntries[count] = values[key];
                count++;
            }
        }
        return string.Join(" / ", matrixCellEntries.Take(count));
    }

    /// <summary>
    /// Maps the column to its measured row height plus the 10 percent margin. Example: a pipe
    /// height of 5 gives 5.5. A comment row is at least as tall as a pipe row. A column in no
    /// category gets height 1.
    /// </summary>
    protected double GetScaledCellHeight(EEvdaniaLaengsschnittColumns schriftbandColumn)
    {
        if (schriftbandColumn == EEvdaniaLaengsschnittColumns.e_Bezeichnung)
        {
            return DrawingManager.Measurements.SchachtNameCellHeight * _growBy;
        }
        if (schriftbandColumn == EEvdaniaLaengsschnittColumns.e_Kommentar)
        {
            if (DrawingManager.Measurements.KommentarCellHeight < DrawingManager.Measurements.RohrCellHeight)
            {
                return DrawingManager.Measurements.RohrCellHeight * _growBy;
            }
            return DrawingManager.Measurements.KommentarCellHeight * _growBy;
        }
        if (EvdaniaLaengsschnittColumnHelper.IsRohrColumn(schriftbandColumn))
        {
            return DrawingManager.Measurements.RohrCellHeight * _growBy;
        }
        if (EvdaniaLaengsschnittColumnHelper.IsSchachtColumn(schriftbandColumn) || EvdaniaLaengsschnittColumnHelper.IsWasserstandsColumn(schriftbandColumn) || EvdaniaLaengsschnittColumnHelper.IsFliesszeitColumn(schriftbandColumn))
        {
            return DrawingManager.Measurements.SchachtCellHeight * _growBy;
        }
        return 1;
    }

    /// <summary>
    /// A closed rectangle, five points with the first repeated, spanning the element's stationing
    /// range and the current row's vertical band.
    /// </summary>
    private List<Vector3D> CreateCell()
    {
        return new List<Vector3D>
        {
            new Vector3D(DrawingManager.Stationierung, verticalCellOffset, 0.0),
            new Vector3D(DrawingManager.Stationierung, verticalCellOffset + _currentCellHeight, 0.0),
            new Vector3D(DrawingManager.Stationierung + DrawingManager.ElementLaenge, verticalCellOffset + _currentCellHeight, 0.0),
            new Vector3D(DrawingManager.Stationierung + DrawingManager.ElementLaenge, verticalCellOffset, 0.0),
            new Vector3D(DrawingManager.Stationierung, verticalCellOffset, 0.0)
        };
    }

    /// <summary>
    /// Center of the current cell. Example: stationing 100, length 40, offset 10 and height 6 give
    /// (120, 13).
    /// </summary>
    private Vector2 GetCellMidPoint()
    {
        return new Vector2(DrawingManager.Stationierung + DrawingManager.ElementLaenge / 2.0, verticalCellOffset + _currentCellHeight / 2.0);
    }

    private Vector2 GetCellLowerLeftPoint()
    {
        return new Vector2(DrawingManager.Stationierung, verticalCellOffset);
    }

    private Vector2 GetCellLowerRightPoint()
    {
        return new Vector2(DrawingManager.Stationierung + DrawingManager.ElementLaenge, verticalCellOffset);
    }

    /// <summary>
    /// Adds nothing when there is neither text nor a bound property. With both an entity and a
    /// property, it creates a bound draw call limited to the element length. Otherwise it creates a
    /// plain text call with the given text.
    /// </summary>
    protected void CreateText(DrawCalls drawCalls, Vector2 insertionPoint, Vector2? centerPoint, int angle = 0, string text = null, EvdaniaObjektDO entity = null, PropertyInfo info = null)
    {
        if (string.IsNullOrEmpty(text) && info == null)
        {
            return;
        }
        Vector3D? centerPoint3D = default(Vector3D?);
        if (centerPoint.HasValue)
        {
            centerPoint3D = new Vector3D(centerPoint.Value.X, centerPoint.Value.Y, 0.0);
        }
        DrawCall drawCall;
        if (entity != null && info != null)
        {
            drawCall = new BoundTextDrawCall(entity, info, new Vector3D(insertionPoint.X, insertionPoint.Y, 0.0), centerPoint3D, angle)
            {
                Width = DrawingManager.ElementLaenge,
            };
        }
        else
        {
            drawCall = new TextDrawCall(text, new Vector3D(insertionPoint.X, insertionPoint.Y, 0.0), centerPoint3D, angle);
        }
        drawCalls.Add(drawCall);
    }

    /// <summary>
    /// Shifts a center point to the text's start so the measured text is centered on it. Example: a
    /// 10×4 text at (50, 20) gives (45, 22).
    /// </summary>
    protected Vector2 OffsetTextInsertionPointHorzVert(string text, Vector2 insertionPoint)
    {
        var measurement = MeasureText(text);
        return new Vector2(insertionPoint.X - measurement.Width / 2.0, insertionPoint.Y + measurement.Height / 2.0);
    }

    protected Vector2 OffsetTextInsertionPointHorz(string text, Vector2 insertionPoint)
    {
        var measurement = MeasureText(text);
        return new Vector2(insertionPoint.X - measurement.Width / 2.0, insertionPoint.Y);
    }

    protected Vector2 OffsetTextInsertionPointVert(string text, Vector2 insertionPoint)
    {
        var measurement = MeasureText(text);
        return new Vector2(insertionPoint.X, insertionPoint.Y + measurement.Height / 2.0);
    }

    protected Vector2 ApplyLeftPadding(Vector2 insertionPoint)
    {
        return new Vector2(PaddingText + insertionPoint.X, insertionPoint.Y);
    }

    /// <summary>
    /// Fills even rows with a solid color. The configured percentage is taken as transparency: 25
    /// gives round(0.25×255)=64, so alpha = 255−64 = 191. The color is white unless an RGB value is
    /// configured. Only the R, G and B channels of the configured integer are used.
    /// </summary>
    protected void SchraffiereZeile(DrawCalls drawCalls, PolylineDrawCall pdc)
    {
        if (IsSchraffurRow)
        {
            var hatchCorners = new List<Vector3D>();
            for (int i = 0; i < pdc.DefiningGeometry.Count; i++)
            {
                hatchCorners.Add(pdc.DefiningGeometry[i]);
            }

            byte colorOpacity = (byte)(255 - Math.Round(DrawingManager.Konfiguration.SchraffSchriftbandAlphaPcnt / 100.0 * 255.0));
            var hatchColor = Color.FromArgb(colorOpacity, byte.MaxValue, byte.MaxValue, byte.MaxValue);
            if (DrawingManager.Konfiguration.SchraffFarbeSchriftRGB != null)
            {
                var value = System.Drawing.Color.FromArgb(DrawingManager.Konfiguration.SchraffFarbeSchriftRGB.Value);
                hatchColor = Color.FromArgb(colorOpacity, value.R, value.G, value.B);
            }
            var hatch = new HatchDrawCall
            {
                DefiningGeometry = hatchCorners,
                SchraffurTyp = EEvdaniaLaengsschnittSchraffurTyp.e_Vollflaeche,
                HatchColor = hatchColor
            };
            drawCalls.Add(hatch);
        }
    }

    /// <summary>
    /// Example: 2 gives "N2", which prints 3.14159 as 3.14 with the culture's group separators.
    /// </summary>
    private string GetFloatingPointFormatString(int decimalPlaces)
    {
        return $"N{decimalPlaces}";
    }

    /// <summary>
    /// A circular profile shows its short code and height. Other profiles show "(height/width)",
    /// with the width multiplied by 1000 and 0 when unknown. Example: height 800 and width 1.2 give
    /// "(800/1200)".
    /// </summary>
    private string GetProfilbeschreibung(RohrDO rohr, double hoehe)
    {
        EProfiltyp profiltyp = rohr.Profiltyp;
        if (profiltyp == EProfiltyp.CircularConduit)
        {
            return $"{KanteProfilDO.ProfilKuerzel(profiltyp, true)} {hoehe}";
        }
        double breite = 0;
        if (rohr.GetProfilBreite() != null)
        {
            breite = rohr.GetProfilBreite().Value * 1000.0;
        }
        return $"{KanteProfilDO.ProfilKuerzel(profiltyp, true)} ({hoehe}/{breite})";
    }

    private string SecondsToTimeText(double seconds)
    {
        // The seconds are rounded to whole seconds first. Example: 3725.4 gives 3725 and
        // "01:02:05".
        TimeSpan timeSpan = new TimeSpan(0, 0, (int)Math.Round(seconds));
        return timeSpan.ToString("hh\\:mm\\:ss");
    }

    /// <summary>
    /// Measures with the configured font at the text height factor, then adds the 10 percent
    /// margin. Example: 20×5 gives 22×5.5.
    /// </summary>
    protected Size MeasureText(string textContent)
    {
        var size = MeasureAdapter.MeasureText(textContent, new Font(DrawingManager.Konfiguration.Schriftart, (float)TextDrawCall.TexthoehenFaktor));
        return new Size(size.Width * _growBy, size.Height * _growBy);
    }

    /// <summary>
    /// As MeasureText, but the text wraps at the given width, so the height grows with the line
    /// count.
    /// </summary>
    protected Size MeasureTextHeightWithFixedWidth(string textContent, double width)
    {
        var size = MeasureAdapter.MeasureTextHeightWithFixedWidth(textContent, width, new Font(DrawingManager.Konfiguration.Schriftart, (float)TextDrawCall.TexthoehenFaktor));
        return new Size(size.Width * _growBy, size.Height * _growBy);
    }

    /// <summary>
    /// Lists, per element type, the columns that do not apply and show "-". The types are compared
    /// exactly, so subclasses of these types are not matched.
    /// </summary>
    private bool IsSkipColumn(EEvdaniaLaengsschnittColumns col, Type t)
    {
        if (t == typeof(WehrDO) && (col == EEvdaniaLaengsschnittColumns.e_Profilbeschreibung || col == EEvdaniaLaengsschnittColumns.e_Rohrlaenge || col == EEvdaniaLaengsschnittColumns.e_Gefaelle_isoliert || col == EEvdaniaLaengsschnittColumns.e_Gefaelle_in_Prozent || col == EEvdaniaLaengsschnittColumns.e_gefaelle_in_Promille || col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit))
        {
            return true;
        }
        if (t == typeof(GrundSeitenauslassDO) && (col == EEvdaniaLaengsschnittColumns.e_Gefaelle_isoliert || col == EEvdaniaLaengsschnittColumns.e_Gefaelle_in_Prozent || col == EEvdaniaLaengsschnittColumns.e_gefaelle_in_Promille || col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Rohrlaenge))
        {
            return true;
        }
        if (t == typeof(SchieberDO) && (col == EEvdaniaLaengsschnittColumns.e_Gefaelle_isoliert || col == EEvdaniaLaengsschnittColumns.e_Gefaelle_in_Prozent || col == EEvdaniaLaengsschnittColumns.e_gefaelle_in_Promille || col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Rohrlaenge))
        {
            return true;
        }
        if (t == typeof(DrosselDO) && (col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Rohrlaenge))
        {
            return true;
        }
        if (t == typeof(HReglerDO) && (col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit))
        {
            return true;
        }
        if (t == typeof(QReglerDO) && (col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit))
        {
            return true;
        }
        if (t == typeof(PumpeDO) && (col == EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum || col == EEvdaniaLaengsschnittColumns.e_Geschwindigkeit || col == EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss || col == EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Fliesszeit || col == EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit || col == EEvdaniaLaengsschnittColumns.e_Rohrlaenge))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Converts an absolute elevation to drawing Y relative to the reference height. Example: 105
    /// with reference 100 and factor 10 gives 50.
    /// </summary>
    protected double AdjustHeight(double height)
    {
        return (height - DrawingManager.Bezugshoehe) * DrawingManager.Hoehenfaktor;
    }
}
