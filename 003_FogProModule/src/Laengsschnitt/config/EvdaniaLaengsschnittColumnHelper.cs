/*
 * GetColumnList splits a configuration string on ';' and hands each entry to GetColumnByName.
 * GetColumnByName parses the entry as an enum name and keeps it only if IsDisplayColumn allows it.
 * The four group predicates are independent switch lookups with no shared state, and no value
 * appears in more than one of them, so a column belongs to at most one group. GetDefaultEntries
 * supplies a fixed set of eight columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.config
{
    /// <summary>
    /// Static helpers that sort EEvdaniaLaengsschnittColumns values into Schacht, Rohr,
    /// Wasserstand and Fliesszeit groups and decide which columns may be shown in the profile
    /// table.
    /// </summary>
    internal class EvdaniaLaengsschnittColumnHelper
    {
        /// <summary>
        /// Prüft ob eine Spalte mit gegebenem Namen als Schachtspalte deklariert wurde.
        /// </summary>
        public static bool IsSchachtColumn(EEvdaniaLaengsschnittColumns col)
        {
            // Only the Schacht values listed below (and the node columns the drawer writes) return
            // true; every other value, including ones added to the enum later, falls to false.
            bool result = false;
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.SchachtOberkanteGestaendStart:
                case EEvdaniaLaengsschnittColumns.SchachtOberkanteGestaendEnde:
                case EEvdaniaLaengsschnittColumns.SchachtSohlhoeheStart:
                case EEvdaniaLaengsschnittColumns.SchachtSohlhoeheEnde:
                case EEvdaniaLaengsschnittColumns.SchachtDeckelBodenabstand:
                case EEvdaniaLaengsschnittColumns.SchachtDeckelhoehe:
                // Both the start and end height pairs above and the e_ prefixed node values from
                // here on return true.
                case EEvdaniaLaengsschnittColumns.e_Bezeichnung:
                case EEvdaniaLaengsschnittColumns.e_Sohlhoehe:
                case EEvdaniaLaengsschnittColumns.e_Deckelhoehe:
                case EEvdaniaLaengsschnittColumns.e_Gelaendehoehe:
                case EEvdaniaLaengsschnittColumns.e_Einbautiefe_Deckel:
                case EEvdaniaLaengsschnittColumns.e_Einbautiefe_Gelaende:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Prüft ob eine Spalte mit gegebenem Namen als Haltungsspalte deklariert wurde.
        /// </summary>
        public static bool IsRohrColumn(EEvdaniaLaengsschnittColumns col)
        {
            bool result = false;
            // The Rohr group covers pipe heights at start and end, their Kultiviert variants, the
            // four line settings and the e_ pipe attributes below.
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.RohrDeckelGelaendehoeheStart:
                case EEvdaniaLaengsschnittColumns.RohrDeckelGelaendehoeheEnde:
                case EEvdaniaLaengsschnittColumns.RohrInnenhoeheOberkanteStart:
                case EEvdaniaLaengsschnittColumns.RohrInnenhoeheOberkanteEnde:
                case EEvdaniaLaengsschnittColumns.RohrSohlhoeheStart:
                case EEvdaniaLaengsschnittColumns.RohrSohlhoeheEnde:
                case EEvdaniaLaengsschnittColumns.RohrSohlhoeheStartKultiviert:
                case EEvdaniaLaengsschnittColumns.RohrSohlhoeheEndeKultiviert:
                case EEvdaniaLaengsschnittColumns.RohrDeckel_Geländeabstand_Unterkante_Den:
                case EEvdaniaLaengsschnittColumns.RohrDeckel_Geländeabstand_Oberkante_Kanal_Rechts:
                case EEvdaniaLaengsschnittColumns.RohrKanalkoteLinks_Kanalkoterechts:
                case EEvdaniaLaengsschnittColumns.RohrOberkanteLinks_Kanalhoeherechts:
                case EEvdaniaLaengsschnittColumns.RohrOberkanteRechts_Kanalhoelinks:
                case EEvdaniaLaengsschnittColumns.RohrOberkanteLinks_OberkanteRechts:
                case EEvdaniaLaengsschnittColumns.RohrLinienEinstellung1:
                case EEvdaniaLaengsschnittColumns.RohrLinienEinstellung2:
                case EEvdaniaLaengsschnittColumns.RohrLinienEinstellung3:
                case EEvdaniaLaengsschnittColumns.RohrLinienEinstellung4:
                // From here the e_ values cover per-pipe data such as name, profile, length,
                // slope, roughness, speed and surface water levels.
                case EEvdaniaLaengsschnittColumns.e_Haltungsbezeichnung:
                case EEvdaniaLaengsschnittColumns.e_Profilbeschreibung:
                case EEvdaniaLaengsschnittColumns.e_Rohrlaenge:
                case EEvdaniaLaengsschnittColumns.e_Material:
                case EEvdaniaLaengsschnittColumns.e_Strasse:
                case EEvdaniaLaengsschnittColumns.e_Kommentar:
                case EEvdaniaLaengsschnittColumns.e_Rauheit:
                case EEvdaniaLaengsschnittColumns.e_Gefaelle_in_Prozent:
                case EEvdaniaLaengsschnittColumns.e_gefaelle_in_Promille:
                case EEvdaniaLaengsschnittColumns.e_Gefaelle_isoliert:
                case EEvdaniaLaengsschnittColumns.e_Gelaendehoehe_Mitte:
                case EEvdaniaLaengsschnittColumns.e_Deckelhoehe_Mitte:
                case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit:
                case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Max:
                case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Min:
                case EEvdaniaLaengsschnittColumns.e_OberflaechenWasserFluss:
                case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum:
                case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Maximum:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Prüft ob eine Spalte mit gegebenem Namen als Wasserstandsspalte deklariert wurde.
        /// </summary>
        public static bool IsWasserstandsColumn(EEvdaniaLaengsschnittColumns col)
        {
            // The raw start and end heights, their Kultiviert variants and the 1D water level
            // columns the drawer writes count as Wasserstand columns.
            bool result = false;
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.WasserstandsHoeheStart:
                case EEvdaniaLaengsschnittColumns.WasserstandsHoeheEnde:
                case EEvdaniaLaengsschnittColumns.WasserstandsHoeheStartKultiviert:
                case EEvdaniaLaengsschnittColumns.WasserstandsHoeheEndeKultiviert:
                // Both the normal and the RW 1D extremes belong here, while the e_Spiegel_OW
                // values count as Rohr columns instead.
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Maximum:
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Minimum:
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Maximum:
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Minimum:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Prüft ob eine Spalte mit gegebenem Namen als Fließzeitspalte deklariert wurde.
        /// </summary>
        public static bool IsFliesszeitColumn(EEvdaniaLaengsschnittColumns col)
        {
            bool result = false;
            // Eight values return true: three FliesszeitBis values, S_Wert and four e_ flow time
            // values.
            switch (col)
            {
                case EEvdaniaLaengsschnittColumns.FliesszeitBis_S:
                case EEvdaniaLaengsschnittColumns.FliesszeitBis_M:
                case EEvdaniaLaengsschnittColumns.FliesszeitBis_H:
                case EEvdaniaLaengsschnittColumns.S_Wert:
                case EEvdaniaLaengsschnittColumns.e_Fliesszeit:
                case EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit:
                case EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit:
                case EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Diese Funktion prüft, ob eine Spalte angezeigt werden soll.
        /// </summary>
        public static bool IsDisplayColumn(EEvdaniaLaengsschnittColumns col)
        {
            // The default is inverted: every column is shown unless listed below, so an enum value
            // added later is displayable without any change here.
            bool result = true;
            switch (col)
            {
                // These 26 values return false, so GetColumnByName rejects them even when a
                // configuration string names them correctly.
                case EEvdaniaLaengsschnittColumns.SachhaltungPosition:
                case EEvdaniaLaengsschnittColumns.SachhaltungNetzlevel:
                case EEvdaniaLaengsschnittColumns.SachhaltungAbflussSchluessel:
                case EEvdaniaLaengsschnittColumns.SachhaltungLaenge:
                case EEvdaniaLaengsschnittColumns.SachhaltungNeigung:
                case EEvdaniaLaengsschnittColumns.SachhaltungName:
                case EEvdaniaLaengsschnittColumns.WasserstandsRandbedingung:
                case EEvdaniaLaengsschnittColumns.WasserstandAnInnenOberkanteRohr:
                case EEvdaniaLaengsschnittColumns.Variable1:
                case EEvdaniaLaengsschnittColumns.Variable2:
                case EEvdaniaLaengsschnittColumns.Variable3:
                case EEvdaniaLaengsschnittColumns.Variable4:
                case EEvdaniaLaengsschnittColumns.SachhaltungID_Von:
                case EEvdaniaLaengsschnittColumns.SachhaltungID_Nach:
                case EEvdaniaLaengsschnittColumns.SachhaltungSchachtvolumen:
                case EEvdaniaLaengsschnittColumns.SachhaltungBedarfsvolumen:
                case EEvdaniaLaengsschnittColumns.SachhaltungModellierung:
                case EEvdaniaLaengsschnittColumns.SachhaltungKultivierung:
                case EEvdaniaLaengsschnittColumns.SachhaltungSachfluchtfaehigkeit:
                case EEvdaniaLaengsschnittColumns.SachhaltungDatenloeschung:
                case EEvdaniaLaengsschnittColumns.SachhaltungErgaenzen:
                case EEvdaniaLaengsschnittColumns.SachhaltungUmwelt:
                case EEvdaniaLaengsschnittColumns.SachhaltungBallon:
                case EEvdaniaLaengsschnittColumns.SachhaltungBallonPosition:
                case EEvdaniaLaengsschnittColumns.SachhaltungBallonPositionID:
                case EEvdaniaLaengsschnittColumns.Variable5:
                    result = false;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Läd die anzuzeigenden Spaltennamen und ihre eindeutigen EEvdaniaLaengsschnittColumns-ID's aus den übergebenen Spaltennamen-Strings
        /// </summary>
        public static bool GetColumnList(string columnsAsString, List<EEvdaniaLaengsschnittColumns> lstLaengsschnittColumns)
        {
            // Appends to the caller's list without clearing it. A name given twice is added twice,
            // and the result is true if at least one entry was added.
            bool inserted = false;
            // An empty entry, for example one produced by a trailing ';', fails to parse and is
            // skipped.
            string[] entries = columnsAsString.Split(';');
            if (entries.Any())
            {
                // For "SchachtDeckelhoehe;Variable1;Unbekannt" only SchachtDeckelhoehe is added:
                // Variable1 parses but is hidden, and the third entry does not parse.
                foreach (string entry in entries)
                {
                    // A starting value is required because the argument is passed by ref; it is
                    // added only after GetColumnByName has overwritten it.
                    EEvdaniaLaengsschnittColumns col = EEvdaniaLaengsschnittColumns.SachhaltungPosition;
                    if (GetColumnByName(entry, ref col))
                    {
                        inserted = true;
                        lstLaengsschnittColumns.Add(col);
                    }
                }
            }
            return inserted;
        }

        /// <summary>
        /// Parst einen gegeben String in eine EEvdaniaLaengsschnittColumn. Diese wird in laengsschnittColumn gespeichert.
        /// Neue EEvdaniaLaengsschnittColumns müssen in diese Funktion eingefügt werden.
        /// </summary>
        public static bool GetColumnByName(string entry, ref EEvdaniaLaengsschnittColumns laengsschnittColumn)
        {
            bool result = false;
            // Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric strings.
            // A number with no matching name therefore parses, and it then passes IsDisplayColumn
            // through its default branch.
            if (Enum.TryParse(entry, out EEvdaniaLaengsschnittColumns testColumn))
            {
                if (IsDisplayColumn(testColumn))
                {
                    result = true;
                    // The ref argument is written only on success, so on false the caller's value
                    // stays unchanged.
                    laengsschnittColumn = testColumn;
                }
            }
            return result;
        }

        /// <summary>
        /// Gibt die Standardspalten (wie sie in der Laengsschnittgenerierung genutzt werden) zurück.
        /// </summary>
        public static List<EEvdaniaLaengsschnittColumns> GetDefaultEntries()
        {
            // Builds a new list on each call, so callers may change it freely. All eight values
            // pass IsDisplayColumn, and they mix Schacht and Rohr columns.
            return new List<EEvdaniaLaengsschnittColumns>
            {
                EEvdaniaLaengsschnittColumns.SchachtDeckelhoehe,
                EEvdaniaLaengsschnittColumns.RohrOberkanteRechts_Kanalhoelinks,
                EEvdaniaLaengsschnittColumns.SchachtSohlhoeheStart,
                EEvdaniaLaengsschnittColumns.RohrKanalkoteLinks_Kanalkoterechts,
                EEvdaniaLaengsschnittColumns.RohrOberkanteLinks_Kanalhoeherechts,
                EEvdaniaLaengsschnittColumns.RohrSohlhoeheEndeKultiviert,
                EEvdaniaLaengsschnittColumns.RohrSohlhoeheStart,
                EEvdaniaLaengsschnittColumns.RohrSohlhoeheStartKultiviert
            };
        }
    }
}
