/*
 * Runs EliminateOscilation on a settable topology edge, using generalization and oscillation
 * tolerances.
 */
namespace Thiessen.Topology
{
    public interface IOscilationCursor
    {
        ISimpleTopologyEdge Edge { get; set; }
        double GeneralizationTolerance { get; set; }
        double OscilationTolerance { get; set; }
        void EliminateOscilation();
    }
}
