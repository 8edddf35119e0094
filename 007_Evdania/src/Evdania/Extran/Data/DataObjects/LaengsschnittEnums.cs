/*
 * Names the columns of the table under a longitudinal section drawing and the lines and areas of
 * the drawing. GetErgebnisspalte maps each table column that shows run results to the result
 * column holding its values. This lets minimum, maximum, peak and dry-weather columns read the
 * right series, while every other column maps to itself. The two small enums give the kind of a
 * drawn line and the fill of an area.
 */
namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>The rows (columns of the table under the drawing) and lines of a longitudinal section.</summary>
    public enum EEvdaniaLaengsschnittColumns
    {
        /// <summary>
        /// Members have no explicit values, so they count from 0 in declaration order. Inserting or
        /// moving one changes the number of every member after it.
        /// </summary>
        DURCHFLUSSTROCKEN,
        DURCHFLUSSVOLLFUELLUNG,
        Durchfluss,
        FLIESSZEITMAXQTROCKEN,
        FLIESSZEITMAXQVOLL,
        FliesszeitBis_H,
        FliesszeitBis_M,
        FliesszeitBis_S,
        GESCHWINDIGKEITTROCKEN,
        GESCHWINDIGKEITVOLLFUELLUNG,
        Geschwindigkeit,
        RELATIVOBEN,
        RELATIVTROCKENOBEN,
        RohrDeckelGelaendehoeheEnde,
        RohrDeckelGelaendehoeheStart,
        RohrDeckel_Geländeabstand_Oberkante_Kanal_Rechts,
        RohrDeckel_Geländeabstand_Unterkante_Den,
        RohrInnenhoeheOberkanteEnde,
        RohrInnenhoeheOberkanteStart,
        RohrKanalkoteLinks_Kanalkoterechts,
        RohrLinienEinstellung1,
        RohrLinienEinstellung2,
        RohrLinienEinstellung3,
        RohrLinienEinstellung4,
        RohrOberkanteLinks_Kanalhoeherechts,
        RohrOberkanteLinks_OberkanteRechts,
        RohrOberkanteRechts_Kanalhoelinks,
        RohrSohlhoeheEnde,
        RohrSohlhoeheEndeKultiviert,
        RohrSohlhoeheStart,
        RohrSohlhoeheStartKultiviert,
        S_Wert,
        SachhaltungAbflussSchluessel,
        SachhaltungBallon,
        SachhaltungBallonPosition,
        SachhaltungBallonPositionID,
        SachhaltungBedarfsvolumen,
        SachhaltungDatenloeschung,
        SachhaltungErgaenzen,
        SachhaltungID_Nach,
        SachhaltungID_Von,
        SachhaltungKultivierung,
        SachhaltungLaenge,
        SachhaltungModellierung,
        SachhaltungName,
        SachhaltungNeigung,
        SachhaltungNetzlevel,
        SachhaltungPosition,
        SachhaltungSachfluchtfaehigkeit,
        SachhaltungSchachtvolumen,
        SachhaltungUmwelt,
        SchachtDeckelBodenabstand,
        SchachtDeckelhoehe,
        SchachtOberkanteGestaendEnde,
        SchachtOberkanteGestaendStart,
        SchachtSohlhoeheEnde,
        SchachtSohlhoeheStart,
        Variable1,
        Variable2,
        Variable3,
        Variable4,
        Variable5,
        WASSERSTANDOBEN,
        WASSERSTANDTROCKENOBEN,
        WasserstandAnInnenOberkanteRohr,
        WasserstandsHoeheEnde,
        WasserstandsHoeheEndeKultiviert,
        WasserstandsHoeheStart,
        WasserstandsHoeheStartKultiviert,
        WasserstandsRandbedingung,
        /// <summary>
        /// The e_ members are the table columns, and some of them are mapped to the upper-case
        /// result columns by GetErgebnisspalte.
        /// </summary>
        e_Bezeichnung,
        e_Deckelhoehe,
        e_Deckelhoehe_Mitte,
        e_Einbautiefe_Deckel,
        e_Einbautiefe_Gelaende,
        e_Fliesszeit,
        e_Gefaelle_in_Prozent,
        e_Gefaelle_isoliert,
        e_Gelaendehoehe,
        e_Gelaendehoehe_Mitte,
        e_Geschwindigkeit,
        e_Geschwindigkeit_Max,
        e_Geschwindigkeit_Min,
        e_Haltungsbezeichnung,
        e_Kommentar,
        e_Material,
        e_OberflaechenWasserFluss,
        e_Profilbeschreibung,
        e_Rauheit,
        e_Rohrlaenge,
        e_Schwerpunktsfliesszeit,
        e_Sohlhoehe,
        e_Spiegel_OW_Maximum,
        e_Spiegel_OW_Minimum,
        e_Spitzenfliesszeit,
        e_Strasse,
        e_Trockenwetterfliesszeit,
        e_Wasserstand_1D_Maximum,
        e_Wasserstand_1D_Minimum,
        e_Wasserstand_1D_RW_Maximum,
        e_Wasserstand_1D_RW_Minimum,
        e_gefaelle_in_Promille,
    }

    /// <summary>Joins the result columns of the table to the result columns whose values they show.</summary>
    public static class EEvdaniaLaengsschnittColumnsExtensions
    {
        /// <summary>
        /// The result column whose values a column of the table shows per run (the flow times up to
        /// the pipe, its velocities, the levels at the node or the upper end of the edge); any other
        /// column is returned as it is.
        /// </summary>
        public static EEvdaniaLaengsschnittColumns GetErgebnisspalte(this EEvdaniaLaengsschnittColumns column)
        {
            // No column is mapped to an e_ column, so calling this again on its own result returns
            // that result unchanged.
            switch (column)
            {
                // Flow time, peak flow time and centroid flow time all show the same series,
                // FLIESSZEITMAXQVOLL.
                case EEvdaniaLaengsschnittColumns.e_Fliesszeit:
                case EEvdaniaLaengsschnittColumns.e_Spitzenfliesszeit:
                case EEvdaniaLaengsschnittColumns.e_Schwerpunktsfliesszeit:
                    return EEvdaniaLaengsschnittColumns.FLIESSZEITMAXQVOLL;
                // Only the dry-weather flow time reads the dry series of flow times.
                case EEvdaniaLaengsschnittColumns.e_Trockenwetterfliesszeit:
                    return EEvdaniaLaengsschnittColumns.FLIESSZEITMAXQTROCKEN;
                // Maximum velocity reads Geschwindigkeit, and minimum velocity reads
                // GESCHWINDIGKEITTROCKEN.
                case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Max:
                    return EEvdaniaLaengsschnittColumns.Geschwindigkeit;
                case EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Min:
                    return EEvdaniaLaengsschnittColumns.GESCHWINDIGKEITTROCKEN;
                // The 1D maximum and the surface maximum level share one series. The minimum cases
                // below pair the same way with WASSERSTANDTROCKENOBEN.
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Maximum:
                case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Maximum:
                    return EEvdaniaLaengsschnittColumns.WASSERSTANDOBEN;
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_Minimum:
                case EEvdaniaLaengsschnittColumns.e_Spiegel_OW_Minimum:
                    return EEvdaniaLaengsschnittColumns.WASSERSTANDTROCKENOBEN;
                // The RW maximum and minimum read the relative series RELATIVOBEN and
                // RELATIVTROCKENOBEN.
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Maximum:
                    return EEvdaniaLaengsschnittColumns.RELATIVOBEN;
                case EEvdaniaLaengsschnittColumns.e_Wasserstand_1D_RW_Minimum:
                    return EEvdaniaLaengsschnittColumns.RELATIVTROCKENOBEN;
                // Every other column is returned unchanged, for example e_Sohlhoehe, or
                // WASSERSTANDOBEN itself.
                default:
                    return column;
            }
        }
    }

    /// <summary>Kind of a line of the longitudinal section drawing.</summary>
    public enum EEvdaniaLaengsschnittLinientyp
    {
        /// <summary>
        /// Explicit values, so reordering the members keeps their numbers.
        /// </summary>
        Hintergrund = 0,
        Benutzerdefiniert = 1
    }

    /// <summary>Hatching of an area of the longitudinal section drawing.</summary>
    public enum EEvdaniaLaengsschnittSchraffurTyp
    {
        /// <summary>
        /// Explicit values: e_Keine is 0, so a default-initialised field means no fill.
        /// </summary>
        e_Keine = 0,
        e_Vollflaeche = 1,
        e_Schraffur = 2
    }
}
