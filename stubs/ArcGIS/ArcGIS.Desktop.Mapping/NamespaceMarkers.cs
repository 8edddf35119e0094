// Stands in for namespaces of ArcGIS.Desktop.Mapping that 003 imports without using a type of them (ArcGIS.Desktop.Internal.Mapping, ArcGIS.Desktop.Mapping.Rendering.ColorEncodings).
namespace ArcGIS.Desktop.Internal.Mapping
{
    internal static class NamespaceMarker
    {
    }
}

namespace ArcGIS.Desktop.Mapping.Rendering.ColorEncodings
{
    internal static class NamespaceMarker
    {
    }
}
