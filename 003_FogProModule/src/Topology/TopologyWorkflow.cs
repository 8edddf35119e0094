/*
 * Drives topology cleanup. AnalyzeTopologyErrors opens the scratch workspaces, finds errors for
 * the given rules and draws them on the map. FixTopologyErrors passes the errors and parameters to
 * TopologyFixer together with the default scratch workspace, and RemoveAllErrorsBut trims the
 * drawn errors. The scratch workspaces are opened only in AnalyzeTopologyErrors, so it must run
 * before FixTopologyErrors. Dispose releases the scratch geodatabases and the visualizer.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Project;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.ProgressBars;

namespace FogProModule.Topology;

/// <summary>
/// Klasse mit Logik zum automatischen Bereinigen der topologischen Inkonsistenzen.
/// </summary>
internal class TopologyWorkflow : IDisposable
{
    private readonly Geodatabase _geodatabase;
    private readonly ExtranSystem _extranSystem;
    private readonly SpatialReference _spatialReference;
    private readonly TopologyScratchWorkspace _scratchWorkspace;
    private readonly TopologyErrorVisualizer _errorVisualizer;

    public TopologyWorkflow(Geodatabase geodatabase, ExtranSystem extranSystem, FogProMap map, SpatialReference spatialReference)
    {
        _geodatabase = geodatabase;
        _extranSystem = extranSystem;
        _spatialReference = spatialReference;
        _errorVisualizer = new TopologyErrorVisualizer(map, _spatialReference);
        _scratchWorkspace = new TopologyScratchWorkspace();
    }

    public async Task<List<TopologyError>> AnalyzeTopologyErrors(List<TopologyRule> topologyRules, IFogProProgressor progress)
    {
        await _scratchWorkspace.Initialize(progress);
        var analyzer = new TopologyAnalyzer(_geodatabase, _scratchWorkspace, _spatialReference);
        var errors = await analyzer.FindTopologyErrorsAsync(topologyRules, progress);
        // With no errors nothing is drawn and the empty list is returned as is.
        if (!errors.Any())
        {
            return errors;
        }

        await _errorVisualizer.VisualizeTopologyErrorsAsync(errors);
        
        return errors;
    }

    public async Task FixTopologyErrors(List<TopologyError> errors, TopologyFixingParameters parameters, Progressor progress)
    {
        var fixer = new TopologyFixer(errors, parameters, _geodatabase, _extranSystem, _scratchWorkspace.Default);
        await fixer.ExecuteAsync(progress);
    }

    public async Task RemoveAllErrorsBut(HashSet<long> layerOids)
    {
        // Passes on the object IDs of the errors to keep; the visualizer removes all others.
        await _errorVisualizer.RemoveAllBut(layerOids);
    }

    public void Dispose()
    {
        _scratchWorkspace?.Dispose();
        _errorVisualizer?.Dispose();
    }
}
