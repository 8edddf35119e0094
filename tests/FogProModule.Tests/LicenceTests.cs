using System.Reflection;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using Xunit;
using ArcGISProject = ArcGIS.Desktop.Core.Project;

namespace FogProModule.Tests;

public class LicenceTests
{
    /// <summary>Adds a chain of pipes through the model operations, as the drawing tools do.</summary>
    private class AddPipes : BaseOperation
    {
        private readonly int _count;

        public AddPipes(FogProProject project, int count) : base(project)
        {
            _count = count;
        }

        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation()
        {
            var system = _project.ExtranSystem;
            var upper = system.CreateEntity<Evdania.Extran.Data.DataObjects.SchachtDO>();
            upper.XKoordinate = 500000;
            upper.YKoordinate = 5700000;
            for (int i = 1; i <= _count; i++)
            {
                var lower = system.CreateEntity<Evdania.Extran.Data.DataObjects.SchachtDO>();
                lower.XKoordinate = 500000 + 10 * i;
                lower.YKoordinate = 5700000;
                var pipe = system.CreateEntity<Evdania.Extran.Data.DataObjects.RohrDO>();
                pipe.SchachtOben = upper.Name;
                pipe.SchachtUnten = lower.Name;
                upper = lower;
            }
        }

        protected override string GetOperationName() => "Test";
    }

    /// <summary>
    /// Makes a FogPro project with the given number of pipes as the program does after its "new
    /// project" dialog, then opens it again as the host does.
    /// </summary>
    private static async Task<FogProProject> MakeAndReopen(int pipes)
    {
        _ = AddIn.Config;
        var parent = Directory.CreateTempSubdirectory().FullName;
        var create = typeof(ProjectRepository).GetMethod("CreateNewProject", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(string), typeof(string), typeof(SpatialReference) });
        await (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { parent, "Demo" + pipes, SpatialReferenceBuilder.CreateSpatialReference(25832) });
        var project = ProjectRepository.Instance.CurrentProject;
        Assert.NotNull(project);

        await new AddPipes(project, pipes).Execute();
        await ArcGISProject.Current.SaveEditsAsync();
        await ArcGISProject.Current.SaveAsync();

        await ArcGISProject.OpenAsync(ArcGISProject.Current.URI);
        return ProjectRepository.Instance.CurrentProject;
    }

    [Fact]
    public async Task DemoLicence_ClosesAProjectWithMoreThan100Edges()
    {
        Assert.Null(await MakeAndReopen(101));
        Assert.False(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));
    }

    [Fact]
    public async Task DemoLicence_KeepsAProjectWith100Edges()
    {
        var project = await MakeAndReopen(100);

        Assert.NotNull(project);
        Assert.Equal(100, project.GetAnzahlKanten());
        Assert.True(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));
    }
}
