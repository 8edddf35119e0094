using System.Threading.Tasks;
using DotSpatial.Data;

namespace Evdania.HE_Editor.Core.Datenuebernahme
{
    /// <summary>Lets the user pick a data set and gives its features (for data takeover).</summary>
    public interface IFeatureSetProvider
    {
        Task<IFeatureSetProviderResult> GetFeatureSetFromUser();
    }

    public interface IFeatureSetProviderResult
    {
        bool Success { get; }
        string Message { get; }
        string FilePath { get; }
        IFeatureSet FeatureSet { get; }
    }
}
