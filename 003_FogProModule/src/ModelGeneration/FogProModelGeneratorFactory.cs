/*
 * Supplies model generation with a task provider built from the current project's ExtranSystem,
 * which is read anew on each call.
 */
using FogProModule.Project;
using Evdania.HE_Editor.Core.Modellgenerierung;

namespace FogProModule.ModelGeneration
{
    internal class FogProModelGeneratorFactory : ModelgeneratorFactory
    {
        public override IModelgeneratorTaskProvider GetTaskProvider()
        {
            return new ModelGenerator(ProjectRepository.Instance.CurrentProject.ExtranSystem);
        }
    }
}
