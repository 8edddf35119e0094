using System.Reflection;
using System.Runtime.CompilerServices;

using C1.Util.Licensing;

[assembly: AssemblyTitle(AssemblyNames.Title)]
[assembly: AssemblyDescription(AssemblyNames.Desc)]
[assembly: AssemblyProduct(AssemblyNames.Title)]
[assembly: AssemblyVersion(VersionConst.VerString)]
[assembly: AssemblyFileVersion(VersionConst.VersionStr)]
[assembly: AssemblyInformationalVersion(VersionConst.VersionStr)]
[assembly: InternalsVisibleTo("C1TrueDBGridExcel.Tests")]
