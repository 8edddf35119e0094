/*
 * Hierarchical progress reporting. A parent splits its range by task count or by weights and hands
 * out children in order through GetNextChild. Leaf tasks set a step count and then call Step.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace FogProModule.Common.ProgressBars {
    internal interface IEsriProgressorProvider {
        Progressor Progressor { get; }
    }

    public interface IFogProProgressor {
        void PrepareSimpleTaskSharing(int taskCount);
        void PrepareWeightedTaskSharing(params int[] weights);
        void PrepareOwnTask(long stepsCount);
        void Step();
        void Step(int steps);
        void SetPosition(int percent);
        IFogProProgressor GetNextChild();
        void Update();
        double CurrentValueStandardized { get; }
    }

}
