using System.Reflection;
using System.Windows.Input;
using ArcGIS.Desktop.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using FogProModule.Common.UI.ViewModels;
using FogProModule.MenuItems;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.Properties;
using Xunit;

namespace FogProModule.Tests;

/// <summary>
/// The parameter, object-list and assistant dialogs. The maker's forms are Windows
/// Forms, which this machine cannot load: those chains are driven up to the form.
/// </summary>
public class DialogJobsTests
{
    [Fact]
    public async Task Assistant2DBodenklassen_OkCreatesTheSoilClassesWithTheirTables()
    {
        var project = await TestProject.CreateAsync("Bodenklassen");
        await TestProject.ChangeModelAsync(project, system =>
        {
            system.CreateEntity<Bodenklasse2DDO>().Name = Resources.Bodenklasse_2D_Wald;
            system.CreateEntity<Bodenklasse2DDO>().Name = "Eigene";
        });

        // As the button does: the operation runs only after OK in the dialog.
        var viewModel = new OkCancelHelpViewModel(Resources.Assistent2DBodenklassen, Resources.Erzeugung2DBodenklassenNachGalmevik);
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);
        await new OperationAssistant2DBodenklassen(project).Execute();

        var classes = project.ExtranSystem.GetList<Bodenklasse2DDO>();
        Assert.Equal(18, classes.Count);
        var acker = classes.Single(c => c.Name == Resources.Bodenlasse_2D_Ackerland);
        Assert.True(acker.IstTiefenabhaengig);
        Assert.Equal(new[] { (0.02, 10d), (0.1, 22.5) }, acker.Tabelle.Select(p => (p.Key, p.Value)));
        Assert.Equal(Resources.ErzeugtMitAssistent2DBodenklassenNachGalmevik, acker.Kommentar);
        var dach = classes.Single(c => c.Name == Resources.Bodenklasse_2D_Dachflaechen);
        Assert.False(dach.IstTiefenabhaengig);
        Assert.Equal(55, dach.ManningStricklerBeiwert);
        // The existing class keeps its name; the new one gets the next free one.
        Assert.Single(classes, c => c.Name == Resources.Bodenklasse_2D_Wald + "_2");

        // Written to the geodatabase with their tables.
        project = await TestProject.SaveAndReopenAsync();
        var reread = project.ExtranSystem.GetList<Bodenklasse2DDO>();
        Assert.Equal(18, reread.Count);
        Assert.Equal(2, reread.Single(c => c.Name == Resources.Bodenlasse_2D_Ackerland).Tabelle.Count);
    }

    [Theory]
    [InlineData("FogProModule_MenuItems_MenuParameterDialoge_Zeitmuster")]
    [InlineData("FogProModule_MenuItems_MenuAssistentenDialoge_Bodenklassen")]
    [InlineData("FogProModule_MenuItems_MenuAssistentenDialoge_Pauschalkonzept")]
    public async Task DialogButtons_ReachTheMakersFormAndReportThatItCannotBeShown(string damlId)
    {
        var project = await MakeProjectWithPipes(2);
        using var messages = new MessageCapture();

        Click(damlId);
        await WaitFor(() => messages.Text.Contains("System.Windows.Forms"));

        // The click ends in the maker's Windows Forms window (made for the editor's system, the
        // project's), which is not installed here; the button shows the error instead of letting
        // it escape, and the model is unchanged.
        Assert.Contains("System.Windows.Forms", messages.Text);
        Assert.Same(project.ExtranSystem, EditorManager.Manager.ExtranSystem);
        Assert.Same(project, ProjectRepository.Instance.CurrentProject);
        Assert.Equal(2, project.ExtranSystem.GetList<RohrDO>().Count);
    }

    [Fact]
    public void ParameterButtons_EachNameTheirOperation()
    {
        // The name reaches the edit operation once the maker's form closes, which it cannot here.
        Type[] types;
        try { types = typeof(ParameterButton).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types; } // the views' WPF types do not load here
        foreach (var type in types.Where(t => t?.IsSubclassOf(typeof(ParameterButton)) == true))
        {
            var name = type.GetProperty("OperationName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Activator.CreateInstance(type, true));
            Assert.False(string.IsNullOrEmpty((string)name), type.Name);
        }
    }

    [Fact]
    public async Task ParameterButton_OverTheDemoLimit_OpensNothing()
    {
        await MakeProjectWithPipes(ProjectRepository.MAXDEMOCOUNT + 1);
        using var messages = new MessageCapture();

        Click("FogProModule_MenuItems_MenuParameterDialoge_Regenreihe");
        string demoLimit = string.Format(Resources.DemoLimitExcActionNotAllowed, ProjectRepository.MAXDEMOCOUNT);
        await WaitFor(() => messages.Text.Contains(demoLimit));

        Assert.Contains(demoLimit, messages.Text);
        Assert.DoesNotContain("System.Windows.Forms", messages.Text);
    }

    /// <summary>A project with a chain of the given number of pipes.</summary>
    private static async Task<FogProProject> MakeProjectWithPipes(int pipes)
    {
        var project = await TestProject.CreateAsync("Dialoge");
        await TestProject.ChangeModelAsync(project, system =>
        {
            var upper = system.CreateEntity<SchachtDO>();
            for (int i = 1; i <= pipes; i++)
            {
                var lower = system.CreateEntity<SchachtDO>();
                lower.XKoordinate = 10 * i;
                var pipe = system.CreateEntity<RohrDO>();
                pipe.SchachtOben = upper.Name;
                pipe.SchachtUnten = lower.Name;
                upper = lower;
            }
        });
        return project;
    }

    /// <summary>
    /// The message boxes shown from here on: the host's stand-in writes each to the console (and
    /// answers OK).
    /// </summary>
    private sealed class MessageCapture : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _shown = new();

        public MessageCapture() => Console.SetOut(TextWriter.Synchronized(_shown));

        public string Text => _shown.ToString();

        public void Dispose() => Console.SetOut(_console);
    }

    private static void Click(string damlId) => ((ICommand)FrameworkApplication.GetPlugInWrapper(damlId)).Execute(null);

    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        await Task.Delay(100);
    }
}
