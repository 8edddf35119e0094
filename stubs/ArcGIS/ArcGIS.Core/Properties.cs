// Stands in for the assembly-level settings of ArcGIS.Core: the host stand-in's other assemblies may reach its internals (storage, shape conversion).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ArcGIS.Desktop.Framework")]
[assembly: InternalsVisibleTo("ArcGIS.Desktop.Core")]
[assembly: InternalsVisibleTo("ArcGIS.Desktop.Mapping")]
[assembly: InternalsVisibleTo("ArcGIS.Desktop.Editing")]
[assembly: InternalsVisibleTo("ArcGIS.Desktop.Catalog")]
[assembly: InternalsVisibleTo("ArcGIS.Desktop.Layouts")]
