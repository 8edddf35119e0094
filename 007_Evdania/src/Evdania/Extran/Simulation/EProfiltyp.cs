namespace Evdania.Extran.Simulation
{
    /// <summary>Cross-section profile type of an edge.</summary>
    public enum EProfiltyp
    {
        kreisrund = 0,
        CircularConduit = kreisrund,
        Eiprofil = 1,
        Maulprofil = 2,
        Rechteck = 3,
        Sonderprofil = 4
    }
}
