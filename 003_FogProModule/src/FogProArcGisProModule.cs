using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using Evdania.HE_Editor.Core;
using Evdania.HE_Editor.Core.Modellgenerierung;
using FogProModule.Common;
using FogProModule.ModelGeneration;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using FogProModule.Simulation;

namespace FogProModule;

/// <summary>
/// The add-in's module, created by the host from Config.daml (autoLoad). Its initialisation joins up
/// what every job needs: the project repository (which subscribes to the project events), the edit
/// operation factory, and the model generator and simulation hooks of the editor.
/// </summary>
internal class FogProArcGisProModule : Module
{
    private static FogProArcGisProModule _current;

    /// <summary>
    /// The loaded module, or null while the code runs without the host.
    /// </summary>
    public static FogProArcGisProModule Current =>
        _current ??= (FogProArcGisProModule)FrameworkApplication.FindModule("FogProModule_Module");

    protected override bool Initialize()
    {
        _current = this;
        AssemblyHelper.Initialize(typeof(FogProArcGisProModule).Assembly);
        ProxyFactoryHolder.Current.Factory = new EditOperationFactory();
        ModelgeneratorFactory.Current = new FogProModelGeneratorFactory();
        EditorManager.Manager.SimulationCustomActions = new EvdaniaSimulationCustomActions();
        _ = ProjectRepository.Instance;
        return true;
    }
}
