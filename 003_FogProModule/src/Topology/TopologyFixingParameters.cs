/*
 * Immutable settings for one fixing run: the gap strategy, the overlap strategy and the
 * UpdateNumericArea flag, which TopologyWorkflow hands to TopologyFixer.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ScratchWorkspace;

namespace FogProModule.Topology;

public class TopologyFixingParameters
{
    public EGapFixingStrategy GapFixingStrategy { get; }

    public EOverlapFixingStrategy OverlapFixingStrategy { get; }

    public bool UpdateNumericArea { get; }

    public TopologyFixingParameters(
        EGapFixingStrategy gapFixingStrategy,
        EOverlapFixingStrategy overlapFixingStrategy,
        bool updateNumericArea)
    {
        GapFixingStrategy = gapFixingStrategy;
        OverlapFixingStrategy = overlapFixingStrategy;
        UpdateNumericArea = updateNumericArea;
    }
}
