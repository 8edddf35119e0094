/*
 * Checks that the add-in comes up with the module and the program's factories and editor hooks in
 * place, and that every control and dock pane declared in the add-in configuration maps to a
 * concrete class of the matching framework base type. Each test reads AddIn.Config before anything
 * else, and all the lookups and factory checks are made after that read.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using Evdania.HE_Editor.Core;
using Evdania.HE_Editor.Core.Modellgenerierung;
using FogProModule.ModelGeneration;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using FogProModule.Simulation;
using Xunit;

namespace FogProModule.Tests;

public class StartTests
{
    [Fact]
    public void AddIn_Loads_AndTheModuleJoinsUpTheJobs()
    {
        var config = AddIn.Config;

        // Same rather than Equal: the module the framework finds under this id must be the very
        // instance that FogProArcGisProModule.Current exposes.
        Assert.Same(FogProArcGisProModule.Current, FrameworkApplication.FindModule("FogProModule_Module"));
        Assert.IsType<EditOperationFactory>(ProxyFactoryHolder.Current.Factory);
        Assert.IsType<FogProModelGeneratorFactory>(ModelgeneratorFactory.Current);
        Assert.IsType<EvdaniaSimulationCustomActions>(EditorManager.Manager.SimulationCustomActions);
        // The repository singleton itself must serve as the editor's export provider.
        Assert.Same(ProjectRepository.Instance, EditorManager.Manager.FogProExportProvider);
        Assert.NotEmpty(config.Controls);
    }

    [Fact]
    public void EveryDamlId_ResolvesToItsPlugInClass()
    {
        var config = AddIn.Config;
        var assembly = typeof(FogProArcGisProModule).Assembly;
        var bases = new Dictionary<string, Type>
        {
            ["button"] = typeof(Button), ["tool"] = typeof(Tool), ["gallery"] = typeof(Gallery),
            ["checkBox"] = typeof(CheckBox), ["dockPane"] = typeof(DockPane),
        };

        foreach (var entry in config.Controls.Concat(config.DockPanes))
        {
            // Class names in the configuration are relative to its default namespace. An unknown
            // name makes GetType return null, and the next assert reports both the id and the
            // class name.
            var type = assembly.GetType(config.DefaultNamespace + "." + entry.ClassName);
            Assert.True(type != null, entry.Id + ": " + entry.ClassName);
            Assert.False(type.IsAbstract, entry.Id);
            // A Kind that is not a key of bases throws KeyNotFoundException here instead of
            // failing the assert.
            Assert.True(bases[entry.Kind].IsAssignableFrom(type), entry.Id + " is no " + entry.Kind);
            if (entry.Kind != "dockPane")
            {
                // Dock panes are left out of this lookup. For every other kind, the plug-in
                // wrapper found by the id must carry that same id.
                Assert.Equal(entry.Id, FrameworkApplication.GetPlugInWrapper(entry.Id).ID);
            }
        }

        // Every gallery entry names a control of the add-in.
        var ids = config.Controls.Select(c => c.Id).ToHashSet();
        Assert.All(config.CategoryComponents, c => Assert.Contains(c.Id, ids));
        // The gallery entries must fall into exactly 13 distinct categories.
        Assert.Equal(13, config.CategoryComponents.Select(c => c.Category).Distinct().Count());
    }
}
