// Stands in for the CIM layer document classes of the ArcGIS Pro SDK (ArcGIS.Core.CIM.CIMLayerDocument, CIMFeatureLayer, CIMGroupLayer, data connections): plain data holders.
namespace ArcGIS.Core.CIM
{
    public abstract class CIMDefinition : CIMObject
    {
        public string Name { get; set; }

        public string URI { get; set; }
    }

    public abstract class CIMBaseLayer : CIMDefinition
    {
    }

    public abstract class CIMDataConnection : CIMObject
    {
    }

    /// <summary>A dataset of a workspace.</summary>
    public class CIMStandardDataConnection : CIMDataConnection
    {
        public string Dataset { get; set; }
    }

    public class CIMFeatureTable : CIMObject
    {
        public CIMDataConnection DataConnection { get; set; }
    }

    public class CIMFeatureLayer : CIMBaseLayer
    {
        public CIMFeatureTable FeatureTable { get; set; }

        public CIMRenderer Renderer { get; set; }
    }

    public class CIMGroupLayer : CIMBaseLayer
    {
        /// <summary>The URIs of the member layers.</summary>
        public string[] Layers { get; set; } = new string[0];
    }

    /// <summary>The content of a layer file (.lyrx).</summary>
    public class CIMLayerDocument : CIMObject
    {
        public CIMDefinition[] LayerDefinitions { get; set; } = new CIMDefinition[0];
    }
}
