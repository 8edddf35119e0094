using System.Collections.Generic;
using System.Threading.Tasks;
using Evdania.Extran.Simulation;

namespace Evdania.HE_Editor.Core
{
    /// <summary>A pipe as read from a ZEBEV result database.</summary>
    public class ZebevRohrDTO
    {
        public string Name { get; set; }
        public EProfiltyp Profiltyp { get; set; }
        public double Geometrie1 { get; set; }
        public EPlanungsstatus Planungsstatus { get; set; }
    }

    /// <summary>Dry-weather discharge of a transport element from an EXTRAN result.</summary>
    public class ExtranTransportelementDTO
    {
        public string Name { get; set; }
        public double DurchflussTrocken { get; set; }
    }

    /// <summary>Maximal volume of a transport element from an EXTRAN result.</summary>
    public class ExtranTransportelementMaximalwerteDTO
    {
        public string Name { get; set; }
        public double GanglinieVolumen { get; set; }
    }

    /// <summary>Largest and smallest discharge of a transport element from an EXTRAN result.</summary>
    public class ExtranTransportelementDurchlussMinMaxDTO
    {
        public string Name { get; set; }
        public double DurchflussMax { get; set; }
        public double DurchflussMin { get; set; }
    }

    /// <summary>Reads values from the result databases of a simulation.</summary>
    public interface ISqlResultAccessor
    {
        Task OpenDb(string dateiname);
        Task<List<ZebevRohrDTO>> GetZebevDataAsync(string dateiname);
        Task<List<ExtranTransportelementDTO>> GetTransportelementDataAsync(string dateiname);
        Task<List<ExtranTransportelementMaximalwerteDTO>> GetTransportelementMaximalwerteDataAsync(string dateiname);
        Task<List<ExtranTransportelementDurchlussMinMaxDTO>> GetTransportelementDurchflussMinMaxDataAsync(string dateiname);
        Task CloseDb(string dateiname);
    }
}
