using ArcGIS.Core.Data;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Proxies;

namespace FogProModule.Topology;

/// <summary>
/// Initialisiert die Scratch-Workspace-Geodatabases, die sich ausschließlich mit der Topologie beschäftigen.
/// </summary>
internal class TopologyScratchWorkspace : IDisposable
{
    public Geodatabase Default { get; private set; }

    public Geodatabase Workspace2 { get; private set; }

    public async Task Initialize(IFogProProgressor p)
    {
        // Two separate connections to the scratch database are opened; Workspace2 is available to
        // analysis that needs a second one.
        Default = await InitScratchWorkspace(p);
        Workspace2 = await InitScratchWorkspace(p);
    }

    /// <summary>
    /// Diese Methode stellt sicher, dass ein Scratch-Workspace existiert.
    /// </summary>
    /// <returns>Geodatabase: das zurückgegebene Geodatabase Objekt gehört in die Verantwortung des Aufrufenden.</returns>
    private async Task<Geodatabase> InitScratchWorkspace(IFogProProgressor p)
    {
        var scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
        Geodatabase scratchWorkspace = default;
        // Geodatabase objects must be created on the ArcGIS worker thread, which is why this runs
        // inside QueuedTaskProxy.
        await QueuedTaskProxy.Run(() =>
        {
            scratchWorkspace = new Geodatabase(
                new FileGeodatabaseConnectionPath(new Uri(scratchWorkspacePath))
            );
        }, p);
        return scratchWorkspace;
    }
    
    public void Dispose()
    {
        // Either connection may still be null if Initialize did not run or failed.
        Default?.Dispose();
        Workspace2?.Dispose();
    }
}
