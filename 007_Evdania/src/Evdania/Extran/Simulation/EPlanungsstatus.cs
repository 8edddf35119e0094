namespace Evdania.Extran.Simulation
{
    /// <summary>Planning state of a network element.</summary>
    public enum EPlanungsstatus
    {
        Vorhanden = 0,
        Planung = 1,
        KopiePlanung = 2
    }
}
