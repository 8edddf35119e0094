/*
 * Numbers every kind of element that import and export can select, from network elements and areas
 * through rain data and parameter tables to the model generator, with explicit values 0 to 37
 * covering all 38 members.
 */
namespace FogProModule.ImportExport
{
    /// <summary>
    /// Legt die zu selektierende Tabelle für einen Import und einen Export fest.
    /// </summary>
    internal enum EImportElementType
    {
        /// <summary>
        /// Each member carries an explicit value, so reordering or inserting members leaves
        /// existing numbers unchanged, and any code that stores or compares these numbers keeps
        /// working.
        /// </summary>
        Elemente = 0,
        Einzelflaechen = 1,
        Modellierungsflaechen = 2,
        Bauwerke = 3,
        Strassenablaeufe = 4,
        Bruchkanten = 5,
        Kontrollquerschnitte = 6,
        Detailgebiete = 7,
        Modellgrenzen = 8,
        Randbedingungen = 9,
        Abflusshindernisse2D = 10,
        Gelaendeaenderungen = 11,
        Regenreihen = 12,
        Regenschreiber = 13,
        Regenraster = 14,
        Regenwasserbehandlungen = 15,
        Messdaten = 16,
        SonderprofileUndGerinne = 17,
        Strassen = 18,
        Siedlungstypen = 19,
        Abflussparameter = 20,
        Bodenklassen = 21,
        Verdunstungen = 22,
        Zeitmuster = 23,
        Einzeleinleiter = 24,
        Aussengebiete = 25,
        Stoffgroessen = 26,
        Regeln = 27,
        Gruppen = 28,
        Risikoklassen = 29,
        KostraDatensaetze = 30,
        Notizen = 31,
        Segmentklassen = 32,
        Bodenklassen2D = 33,
        Modellgenerator = 34,
        HystemParameter = 35,
        ExtranParameter = 36,
        /// <summary>
        /// Extran2DParameter at 37 is the highest value, so a new member would take 38.
        /// </summary>
        Extran2DParameter = 37
    }
}
