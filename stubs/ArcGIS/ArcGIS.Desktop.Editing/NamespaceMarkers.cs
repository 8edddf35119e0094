// Stands in for the namespace ArcGIS.Desktop.Editing.Templates, which 003 imports without using a type of it.
namespace ArcGIS.Desktop.Editing.Templates
{
    internal static class NamespaceMarker
    {
    }
}
