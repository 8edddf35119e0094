using System.Collections.Generic;

namespace Evdania.Gui.Controls
{
    /// <summary>
    /// A result database that the longitudinal section can show: the name the user gave it, its file
    /// and the result types it holds.
    /// </summary>
    public class ResultWrapper
    {
        public ResultWrapper(string resultName, string fileName, List<string> resultTypes)
        {
            ResultName = resultName;
            FileName = fileName;
            ResultTypes = resultTypes;
        }

        public string ResultName { get; }

        public string FileName { get; }

        public List<string> ResultTypes { get; }
    }

    /// <summary>
    /// Tells the longitudinal section which result databases are open in the host.
    /// </summary>
    public interface ILaengsschnittResultManager
    {
        List<ResultWrapper> GetResultInfo();

        string GetTreeViewName(string fileName);

        ResultWrapper Find(string rechenlauf);

        ResultWrapper Find(List<ResultWrapper> info, string rechenlauf);
    }
}
