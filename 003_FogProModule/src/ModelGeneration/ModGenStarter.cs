using System;
using System.Threading;
using Fog.Project.HE7Flooding2D;
using FogProModule.Common;

namespace FogProModule.ModelGeneration;

public class ModGenStarter : ProcessStarter
{
    private const string m_exeName = "ModGen2D.exe";

    public ModGenStarter(string controlFilePath, string modelOutputName)
    {
        // The control file path is quoted so that paths containing spaces stay one argument.
        var arguments = $"\"{controlFilePath}\" -pipe";

        // Any UI language other than German adds "-lang=en"; German runs use no language switch.
        if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() != "de")
        {
            arguments += " -lang=en";
        }

        m_arguments = arguments;

        ModelDirectoryName = modelOutputName;
    }

    /// <summary>
    /// Gets the model directory name.
    /// </summary>
    public string ModelDirectoryName { get; }

    /// <summary>
    /// Gets the name (path) of the exe file.
    /// </summary>
    protected override string ExeName
    {
        get
        {
            // return the path of the installed exe
            var installationPath = GetModelGeneratorInstallationPath();
            // If no installation path is known, an empty exe name is returned.
            if (installationPath == null)
                return "";

            return System.IO.Path.Combine(installationPath, m_exeName);
        }
    }

    /// <summary>
    /// Gets the modelgenerator installation path.
    /// </summary>
    string? GetModelGeneratorInstallationPath()
    {
        return AssemblyHelper.InstallationPath;
    }

    /// <summary>
    /// Gets the type of the process.
    /// </summary>
    /// <value>
    /// The type of the process.
    /// </value>
    public override EProcessType ProcessType
    {
        get { return EProcessType.Undefined; }
    }

    /// <summary>
    /// Gets the arguments.
    /// </summary>
    /// <value>
    /// The arguments.
    /// </value>
    protected override string Arguments
    {
        get { return m_arguments; }
    }

    private readonly string m_arguments;
}
