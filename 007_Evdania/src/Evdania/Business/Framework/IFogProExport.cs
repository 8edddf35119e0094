using System.Threading.Tasks;

namespace Evdania.Business.Framework
{
    /// <summary>A FogPro project that can be written as a model database.</summary>
    public interface IFogProExport
    {
        Task ExportHystemExtranModelDatabase(string dateiname);
    }

    /// <summary>Gives the open FogPro project (null while none is open).</summary>
    public interface IFogProExportProvider
    {
        IFogProExport GetFogProExport();
    }
}
