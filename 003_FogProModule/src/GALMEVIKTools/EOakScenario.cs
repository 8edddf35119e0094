namespace FogProModule.GALMEVIKTools
{
    /// <summary>
    /// Aufstellung aller Szenarien zwischen Wasserstandshöhe im Unterwasserpegel und Hochwasserwahrscheinlichkeit. https://hydrognomon.galmevik.baden-wuerttemberg.de/app/daten-eichprotokolle/.
    /// Im Tabelle steht primär die Vorgabe in der Arbeitshilfe Extran: https://um.baden-wuerttemberg.de/fileadmin/redaktion/m-um/intern/Dateien/Broschueren_und_Service/Informationen/200213_Arbeitsunterlage_2019_03_12.pdf
    /// </summary>
    public enum EOakScenario : short
    {
        // Referenzen:
        // GALMEVIK Excel, siehe set: [2, 11+6, 11+5, 11+4, 11+3]]
        // https://hydrognomon.galmevik.baden-wuerttemberg.de/app/daten-eichprotokolle/
        // https://hwrm-viewer.galmevik.baden-wuerttemberg.de/hwrm-viewer/#c=TeilkonzeptHyd/Wahrsch&p=37&v=cur
        UnverschlaemmtSelten = 0,           //  UFr.=jeweils innerhalb des Planungszeitraums (z. B. Sitzungsjahr, 10 Jahre)
                                            //  HQ10
        UnverschlaemmtAussergewoehnlich = 1,            //  UFr.<=1/100
                                                        //  HQ100
        VerschlaemmtSelten = 2,             //  UFr.>1/10     j-mal  in 10 Jahren
                                            //  HQ10
        VerschlaemmtAussergewoehnlich = 3,              //  1/100 < UFr.<=1/30 j-mal  in 10 Jahren
                                                        // 	HQ30  
        VerschlaemmtExtrem = 4              // UFr.≦1/10  in jedem Planungszeitraum
                                            // mind. HQ10
    }
}
