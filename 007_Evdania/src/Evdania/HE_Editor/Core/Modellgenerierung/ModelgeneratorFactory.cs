using System.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;

namespace Evdania.HE_Editor.Core.Modellgenerierung
{
    /// <summary>Creates the 2D model from a model generator parameter set.</summary>
    public interface IModelgeneratorTaskProvider
    {
        Task GetCreateModelTask(ModellgeneratorparametersatzDO parametersatz);
    }

    /// <summary>
    /// Gives the program's model generator; the program registers its factory in Current.
    /// </summary>
    public abstract class ModelgeneratorFactory
    {
        public static ModelgeneratorFactory Current { get; set; }

        public abstract IModelgeneratorTaskProvider GetTaskProvider();

        /// <summary>
        /// Checks the parameter set and starts the model generation with the registered factory.
        /// </summary>
        public static Task CreateModel(ModellgeneratorparametersatzDO parametersatz)
        {
            if (Current == null)
            {
                throw new System.InvalidOperationException("Kein Modellgenerator registriert.");
            }
            if (parametersatz.HasFatalErrors)
            {
                throw new System.InvalidOperationException($"Der Parametersatz {parametersatz.Name} ist fehlerhaft.");
            }
            return Current.GetTaskProvider().GetCreateModelTask(parametersatz);
        }
    }
}
