// Stands in for the namespace ArcGIS.Core.Internal.CIM of the ArcGIS Pro SDK: 003 imports it but uses none of its types, so it holds only this marker.
namespace ArcGIS.Core.Internal.CIM
{
    internal static class NamespaceMarker
    {
    }
}
