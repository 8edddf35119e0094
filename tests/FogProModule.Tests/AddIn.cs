using System.Reflection;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FogProModule.Tests;

/// <summary>
/// Loads the add-in once per test run, as the host does: from its Config.daml beside the assembly.
/// </summary>
public static class AddIn
{
    private static readonly Lazy<DamlConfig> _config = new(() =>
    {
        Assembly assembly = typeof(FogProArcGisProModule).Assembly;
        return FrameworkApplication.LoadAddIn(Path.Combine(Path.GetDirectoryName(assembly.Location), "Config.daml"), assembly);
    });

    public static DamlConfig Config => _config.Value;
}
