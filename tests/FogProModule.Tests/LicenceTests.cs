/*
 * Checks the demo licence's edge limit: a pipe chain is built, saved and reopened, and 101 edges
 * must leave the project closed while exactly 100 keep it open.
 */
using ArcGIS.Desktop.Framework;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Project;
using Xunit;

namespace FogProModule.Tests;

public class LicenceTests
{
    /// <summary>A project with a chain of the given number of pipes, saved and opened again.</summary>
    private static async Task<FogProProject> MakeAndReopen(int pipes)
    {
        var project = await TestProject.CreateAsync("Demo" + pipes);
        Assert.NotNull(project);
        await TestProject.ChangeModelAsync(project, system =>
        {
            var upper = system.CreateEntity<SchachtDO>();
            upper.XKoordinate = 500000;
            upper.YKoordinate = 5700000;
            // Each pass adds a manhole 10 m further east and a pipe from the previous manhole to
            // it, so n pipes need n + 1 manholes.
            for (int i = 1; i <= pipes; i++)
            {
                var lower = system.CreateEntity<SchachtDO>();
                lower.XKoordinate = 500000 + 10 * i;
                lower.YKoordinate = 5700000;
                var pipe = system.CreateEntity<RohrDO>();
                pipe.SchachtOben = upper.Name;
                pipe.SchachtUnten = lower.Name;
                // The new manhole becomes the next pipe's upper end, which keeps the pipes in one
                // connected chain.
                upper = lower;
            }
        });
        return await TestProject.SaveAndReopenAsync();
    }

    [Fact]
    public async Task DemoLicence_ClosesAProjectWithMoreThan100Edges()
    {
        // A closed project comes back as null.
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
