using System.Reflection;
using ArcGIS.Core.Geometry;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using ArcGISProject = ArcGIS.Desktop.Core.Project;

namespace FogProModule.Tests;

/// <summary>
/// Makes FogPro projects for the tests through the program's own project creation (what follows the
/// "new project" dialog), with the add-in loaded as the host loads it.
/// </summary>
internal static class TestProject
{
    public static async Task<FogProProject> CreateAsync(string name = "Test", int epsg = 25832)
    {
        _ = AddIn.Config;
        var parent = Directory.CreateTempSubdirectory().FullName;
        var create = typeof(ProjectRepository).GetMethod("CreateNewProject", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(string), typeof(string), typeof(SpatialReference) });
        await (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { parent, name, SpatialReferenceBuilder.CreateSpatialReference(epsg) });
        return ProjectRepository.Instance.CurrentProject;
    }

    /// <summary>Runs a change of the object model as one model operation, as the tools do.</summary>
    public static Task ChangeModelAsync(FogProProject project, Action<Evdania.Extran.Data.DataObjects.ExtranSystem> change)
        => new ModelChange(project, change).Execute();

    /// <summary>Saves the project and opens it again, as the host does.</summary>
    public static async Task<FogProProject> SaveAndReopenAsync()
    {
        await ArcGISProject.Current.SaveEditsAsync();
        await ArcGISProject.Current.SaveAsync();
        await ArcGISProject.OpenAsync(ArcGISProject.Current.URI);
        return ProjectRepository.Instance.CurrentProject;
    }

    private class ModelChange : BaseOperation
    {
        private readonly Action<Evdania.Extran.Data.DataObjects.ExtranSystem> _change;

        public ModelChange(FogProProject project, Action<Evdania.Extran.Data.DataObjects.ExtranSystem> change) : base(project)
        {
            _change = change;
        }

        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation() => _change(_project.ExtranSystem);

        protected override string GetOperationName() => "Test";
    }
}
