// Plays the part of the ArcGIS Pro host for the FogPro add-in: loads the add-in from its Config.daml,
// opens a project folder and clicks the plug-ins whose DAML ids are given.
using System.Reflection;
using System.Windows.Input;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: ArcGISPro <project folder> [DAML id ...]");
    return 2;
}

string baseDir = AppContext.BaseDirectory;
var addIn = Assembly.LoadFrom(Path.Combine(baseDir, "FogProModule.dll"));
FrameworkApplication.LoadAddIn(Path.Combine(baseDir, "Config.daml"), addIn);

// A folder with a project file is opened; otherwise a new project of that name is made there.
string folder = Path.GetFullPath(args[0]);
if (Directory.Exists(folder) && Directory.GetFiles(folder, "*.aprx").Length == 1)
{
    await Project.OpenAsync(folder);
}
else
{
    await Project.CreateAsync(new CreateProjectSettings
    {
        Name = Path.GetFileName(folder),
        LocationPath = Path.GetDirectoryName(folder),
        TemplateType = TemplateType.Map
    });
}
Console.WriteLine($"Project {Project.Current.URI} is open.");

int failed = 0;
foreach (string id in args.Skip(1))
{
    var plugIn = FrameworkApplication.GetPlugInWrapper(id);
    if (plugIn == null)
    {
        Console.Error.WriteLine($"{id}: no such plug-in in Config.daml.");
        failed++;
        continue;
    }

    Console.WriteLine($"Click {id} ({plugIn.Caption})");
    try
    {
        ((ICommand)plugIn).Execute(null);
    }
    catch (Exception ex) when (ex is TypeLoadException or FileNotFoundException && (ex.Message.Contains("Presentation") || ex.Message.Contains("System.Windows.Forms"))
                               || ex.Message.Contains("System.Windows.Window"))
    {
        string kind = ex.Message.Contains("System.Windows.Forms") ? "Windows Forms" : "WPF";
        Console.Error.WriteLine($"{id} opens a {kind} window, which this machine cannot show: {ex.Message}");
        failed++;
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine($"{id} failed: {ex}");
        failed++;
    }
}

// As the host on exit: the project is saved and closed (its closing event raised), then the modules unload.
await Project.Current.SaveAsync();
await Project.CloseCurrentAsync();
FrameworkApplication.Close();
return failed == 0 ? 0 : 1;
