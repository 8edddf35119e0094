/*
 * Builds a city.xml file in a given directory from an ExtranSystem. Export creates a RISURSIM root
 * holding the spatial reference name and WKID. GetNodeExporters then appends empty Manholes,
 * Outlets and Inlets_risosurf containers and returns exporters bound to them. Each exporter's
 * AddNodes fills its own container, in list order, and EncodingProvider writes the finished
 * document. The three manhole exporters, one per data-object type, share the single Manholes
 * element, so their entries sit together in the order the list gives them.
 */
using ArcGIS.Core.Geometry;
using Evdania.Extran.Data.DataObjects;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace FogProModule.ModelGeneration
{
    internal class CityFileExporter
    {
        private readonly ExtranSystem _extranSystem;
        private readonly string _directoryPath;
        private readonly SpatialReference _spatialReference;

        private const string CityFilename = "city.xml";

        public CityFileExporter(ExtranSystem extranSystem, string directoryPath, SpatialReference spatialReference)
        {
            _extranSystem = extranSystem;
            _directoryPath = directoryPath;
            _spatialReference = spatialReference;
        }

        public void Export(bool useStreetInlets)
        {
            string path = Path.Combine(_directoryPath, CityFilename);
            XmlDocument document = new XmlDocument();
            XmlNode rootNode = document.CreateElement("RISURSIM");
            document.AppendChild(rootNode);
            XmlTools.CreateChildNodeWithValue(document, rootNode, "spatial_reference_name", _spatialReference.Name);
            XmlTools.CreateChildNodeWithValue(document, rootNode, "spatial_reference_code", _spatialReference.Wkid);

            // The containers are appended before any exporter runs, so the file always orders them
            // Manholes, Outlets, Inlets_risosurf, whatever each exporter adds.
            var exporters = GetNodeExporters(rootNode);
            foreach (var exporter in exporters)
            {
                exporter.AddNodes();
            }

            // The declaration is inserted in front of rootNode on save, so rootNode must already
            // be the document element here.
            EncodingProvider.SaveToFileWithEnconcoding(document, rootNode, path);
        }

        private List<INodeExporter> GetNodeExporters(XmlNode rootNode)
        {
            var nodeManhole = rootNode.OwnerDocument.CreateElement("Manholes");
            rootNode.AppendChild(nodeManhole);
            var nodeOutlet = rootNode.OwnerDocument.CreateElement("Outlets");
            rootNode.AppendChild(nodeOutlet);
            var nodeInlet = rootNode.OwnerDocument.CreateElement("Inlets_risosurf");
            rootNode.AppendChild(nodeInlet);

            var exporters = new List<INodeExporter>() {
                new NodeExporters.ManholeExporter<SchachtDO>(_extranSystem, nodeManhole),
                new NodeExporters.ManholeExporter<SpeicherschachtDO>(_extranSystem, nodeManhole),
                new NodeExporters.ManholeExporter<VersickerungselementDO>(_extranSystem, nodeManhole),

                new NodeExporters.OutletExporter(_extranSystem, nodeOutlet),

                new NodeExporters.InletExporter(_extranSystem, nodeInlet)
            };

            return exporters;
        }
    }
}
