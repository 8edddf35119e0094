/*
 * Names the twenty-eight feature classes a project works with, from Notiz to Gelaendeaenderung.
 */
namespace FogProModule.Project
{
    internal enum EFeatureClasses
    {
        /// <summary>
        /// No explicit values are given, so members are numbered 0 to 27 by position, and inserting
        /// one shifts every later number.
        /// </summary>
        Notiz,
        Strassenablauf,
        Bruchkante,
        Kontrollquerschnitt,
        Detailgebiet,
        Modellgrenze,
        Randbedingung,
        Schacht,
        Speicherschacht,
        Versickerungselement,
        Auslass,
        Haltung,
        Pumpe,
        Wehr,
        GrundSeitenauslass,
        Schieber,
        Drossel,
        QRegler,
        HRegler,
        Bauwerk,
        Aussengebiet,
        Regenschreiber,
        Regenwasserbehandlung,
        Einzeleinleiter,
        Einzelflaeche,
        Einzugsflaeche,
        Abflusshindernis2D,
        Gelaendeaenderung
    }
}
