using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FogProModule.Common
{
    /// <summary>
    /// Installation path, version and copyright of the program, taken from the program's assembly
    /// (the one that called Initialize; before that, the entry assembly).
    /// </summary>
    public static class AssemblyHelper
    {
        private static Assembly _assembly;

        public static Assembly ProgramAssembly => _assembly ?? Assembly.GetEntryAssembly() ?? typeof(AssemblyHelper).Assembly;

        /// <summary>Makes the calling assembly the program assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            _assembly = Assembly.GetCallingAssembly();
        }

        public static void Initialize(Assembly assembly)
        {
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        }

        /// <summary>The folder of the program assembly.</summary>
        public static string InstallationPath => Path.GetDirectoryName(ProgramAssembly.Location) ?? AppContext.BaseDirectory;

        public static Version Version => ProgramAssembly.GetName().Version ?? new Version(0, 0);

        /// <summary>The informational version if there is one, else major.minor.build.</summary>
        public static string VersionString =>
            ProgramAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Version.ToString(3);

        public static string Copyright => ProgramAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
    }
}
