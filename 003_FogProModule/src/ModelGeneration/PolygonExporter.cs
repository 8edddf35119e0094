/*
 * Writes the polygons and lines of one entity type from the ExtranSystem into a numbered series of
 * XML files for a 2D model. A subclass picks the entity type T and supplies the file prefix, the
 * group type, the entity filter, extra attributes, child nodes and the segment class through its
 * overrides. AddPolygoGroupText walks the filtered entities and passes each multipolygon part,
 * interior ring or line string through AddPolygonText, AddLineString and AddPointText. It starts a
 * new file once the current one holds 10000 polygons. CreatePolygonXmlDocument builds the skeleton
 * that every file shares.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Evdania.Gis.Interfaces;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using NetTopologySuite.Geometries;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Coordinate = NetTopologySuite.Geometries.Coordinate;

namespace FogProModule.ModelGeneration
{
    internal abstract class PolygonExporter<T> : IPolygonExporter where T: BusinessEntity, IGeometrieObjekt
    {
        /// <summary>
        /// Only its Name and Wkid are used, and both are written into the header of every file.
        /// </summary>
        protected readonly SpatialReference _spatialReference;
        /// <summary>
        /// Source of the entities, queried once per call to AddPolygoGroupText.
        /// </summary>
        protected readonly ExtranSystem _extranSystem;
        /// <summary>
        /// Polygon count at which the current file is saved and a new one is started.
        /// </summary>
        private const int MAX_NUMBER_OF_POLYGONS_IN_ONE_FILE = 10000;

        public abstract string FilePrefix { get; }

        public abstract string GroupType { get; }

        /// <summary>
        /// When true, AddPolygoGroupText writes only the interior rings of multipolygons, each as a
        /// standalone polygon without holes, and leaves out the exterior rings.
        /// </summary>
        public virtual bool InteriorRingMode { get { return false; } }

        public virtual bool AddInteriorRingsToPolygons { get { return false; } }

        protected PolygonExporter(ExtranSystem extranSystem, SpatialReference spatialReference)
        {
            _spatialReference = spatialReference;
            _extranSystem = extranSystem;
        }

        /// <summary>
        /// Default filter: entities with no geometry or an empty one are dropped before any other
        /// hook runs for them. The overrides here call this first and then add their own
        /// conditions.
        /// </summary>
        protected virtual bool MustConsiderEntity(T entity)
        {
            var geometrie = entity.GetGeometry();
            return (geometrie != null && !geometrie.IsEmpty);
        }

        /// <summary>
        /// A new dictionary is returned on each call, so overrides can add to the base result
        /// without affecting other entities. Its entries become attributes on every polygon element
        /// written for the entity.
        /// </summary>
        protected virtual Dictionary<string, string> GetAdditionalAttributes(T entity)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Each pair becomes a child element named by the key, with the value as its text. Because
        /// this is a list rather than a dictionary, the same key can appear several times.
        /// </summary>
        protected virtual List<KeyValuePair<string, string>> GetAdditionalChildNodes(T entity)
        {
            return new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// default segmentclass 0
        /// </summary>
        protected virtual int GetSegmentclass(T entity)
        {
            return 0;
            // 0: Polygon keine Segmenteigenschaften
            // 1: Polygon entspricht einem Gebäude
        }

        /// <summary>
        /// Returns the file names, not full paths, written into directoryPath, in the order they
        /// were written. If no entity produces a polygon, no file is written and the list is empty.
        /// polygonId counts across all files of one call, so ids continue after a new file is
        /// started instead of starting again at 1.
        /// </summary>
        public List<string> AddPolygoGroupText(string directoryPath)
        {
         
            List<string> filenameList = new List<string>();

            // Files are numbered from 1; for example, the prefix buildings gives buildings_1.xml
            // and then buildings_2.xml after the first new file.
            var fileCount = 1;
            var polygonFileName = FilePrefix + "_" + fileCount.ToString();
            polygonFileName = Path.ChangeExtension(polygonFileName, ".xml");
            var polygonFilePath = Path.Combine(directoryPath, polygonFileName);
            var count = 0;

            var document = CreatePolygonXmlDocument(out var rootNode, out var polygonGroupNode);

            var polygonId = 0;

            foreach (var entity in _extranSystem.GetList<T>(MustConsiderEntity))
            {
                // All hooks are called before the geometry type is checked. An override that
                // throws therefore stops the export even for an entity whose geometry would be
                // skipped.
                var className = entity.GetClassName();
                var additionalAttributes = GetAdditionalAttributes(entity);
                var additionalChildNodes = GetAdditionalChildNodes(entity);
                int segmentclass = GetSegmentclass(entity);
                var geometry = entity.GetGeometry();

                if (geometry.OgcGeometryType == OgcGeometryType.MultiPolygon)
                {
                    var multiPolygon = (MultiPolygon)geometry;

                    // In interior-ring mode, a multipolygon with no holes contributes nothing,
                    // while the line strings handled below are still written in full.
                    if (InteriorRingMode)
                    {
                        foreach (var subItemLinearRing in GetInteriorRings(multiPolygon))
                        {
                            AddPolygonText(polygonGroupNode, subItemLinearRing, null, className, entity.Id, ++polygonId, segmentclass, additionalAttributes, additionalChildNodes);
                            count++;
                        }
                    }
                    else
                    {
                        // Each polygon part becomes its own polygon element sharing the entity's
                        // gis-oid, with its holes written as inner_ring children.
                        foreach (var item in multiPolygon)
                        {
                            if (item is Polygon subItemPolygon)
                            {
                                AddPolygonText(polygonGroupNode, subItemPolygon.ExteriorRing, subItemPolygon.InteriorRings, className, entity.Id, ++polygonId, segmentclass, additionalAttributes, additionalChildNodes);
                                count++;
                            }
                        }
                    }
                }
                else if (geometry.OgcGeometryType == OgcGeometryType.LineString)
                {
                    // A line string is written as the outer point list of a polygon element, with
                    // its points in stored order and no point added.
                    var lineString = (LineString)geometry;
                    AddPolygonText(polygonGroupNode, lineString , null, className, entity.Id, ++polygonId, segmentclass, additionalAttributes, additionalChildNodes);
                    count++;
                }
                else
                {
                    // Any other geometry type produces no output and leaves count unchanged.
                    continue;
                }

                // count rises by one per polygon and is reset after each save. Since the check
                // runs only after a whole entity, a multipolygon can carry count past the limit,
                // so the test uses >= rather than ==.
                if (count >= MAX_NUMBER_OF_POLYGONS_IN_ONE_FILE)
                {
                    // Example: with count at 9999, an entity of three parts raises it to 10002.
                    // That file is saved with 10002 polygons, and the next entity starts file _2
                    // with count 0 while its ids continue from 10003.
                    EncodingProvider.SaveToFileWithEnconcoding(document, rootNode, polygonFilePath);

                    filenameList?.Add(polygonFileName);

                    fileCount++;
                    polygonFileName = $"{FilePrefix}_{fileCount}.xml";
                    polygonFilePath = Path.Combine(directoryPath, polygonFileName);
                    // A new document is needed because the saved one still holds every polygon
                    // written so far. rootNode and polygonGroupNode are replaced together with it
                    // so that later elements go into the new file.
                    document = CreatePolygonXmlDocument(out rootNode, out polygonGroupNode);
                    count = 0;
                }
            }

            // Writes the last partial file. If the total was an exact multiple of the limit, count
            // is 0 here and no empty trailing file is created.
            if (count > 0)
            {
                EncodingProvider.SaveToFileWithEnconcoding(document, rootNode, polygonFilePath);
                filenameList?.Add(polygonFileName);
            }

            return filenameList;
        }


        /// <summary>
        /// Collects the holes of every polygon part in order. Any ring that is not already a
        /// LinearRing is rebuilt from its coordinates through GeometryUtils.CreateLinearRing, and
        /// parts that are not Polygon are ignored.
        /// </summary>
        private List<LinearRing> GetInteriorRings(MultiPolygon multiPolygon)
        {
            List<LinearRing> list = new List<LinearRing>();

            foreach (var item in multiPolygon)
            {
                if (item is Polygon subItemPolygon)
                {
                    foreach (var interiorRing in subItemPolygon.InteriorRings)
                    {
                        if (interiorRing is LinearRing linearRing)
                        {
                            list.Add(linearRing);
                        }
                        else
                        {
                            list.Add(GeometryUtils.CreateLinearRing(interiorRing.Coordinates));
                        }
                    }
                }
            }

            return list;
        }
        

        /// <summary>
        /// Builds a RISURSIM root holding the spatial reference name and code, then a RisoDGM
        /// element with one group element whose type attribute is GroupType. The group node is
        /// handed back through the out parameter because polygons are appended to it, not to the
        /// root. A null reference name leaves that child out, since CreateChildNodeWithValue skips
        /// null strings.
        /// </summary>
        private XmlDocument CreatePolygonXmlDocument(out XmlNode rootNode, out XmlNode polygonGroupNode)
        {
            var xmlDocument = new XmlDocument();

            // root-knoten erstellen
            rootNode = xmlDocument.CreateElement("RISURSIM");
            xmlDocument.AppendChild(rootNode);
            XmlTools.CreateChildNodeWithValue(xmlDocument, rootNode, "spatial_reference_name",
                _spatialReference.Name);
            XmlTools.CreateChildNodeWithValue(xmlDocument, rootNode, "spatial_reference_code",
                _spatialReference.Wkid);

            var risoDgm = xmlDocument.CreateElement("RisoDGM");
            rootNode.AppendChild(risoDgm);
            polygonGroupNode = risoDgm.OwnerDocument.CreateElement("group");
            XmlTools.AddAttributeToNode(polygonGroupNode, "type", GroupType);
            risoDgm.AppendChild(polygonGroupNode);

            return xmlDocument;
        }


        /// <summary>
        /// Writes one polygon element in this order: the id, classname and gis-oid attributes, the
        /// extra attributes, the extra child elements, the outer points, and one inner_ring element
        /// per hole. The extra attributes come after the fixed ones, so a key such as id would
        /// replace the fixed value because XmlAttributeCollection.Append removes an existing
        /// attribute of the same name.
        /// </summary>
        private void AddPolygonText(XmlNode parent, LineString mainGeometry, LineString[] innerRings, string className, int featureId, int index, int segmentClass, Dictionary<string, string> additionalAttributes, IEnumerable<KeyValuePair<string, string>> additionalChildNodes)
        {
            var xmlDocument = parent.OwnerDocument;
            var polygonNode = xmlDocument.CreateElement("polygon");
            parent.AppendChild(polygonNode);
            XmlTools.AddAttributeToNode(polygonNode, "id", index);
            XmlTools.AddAttributeToNode(polygonNode, "classname", className);
            XmlTools.AddAttributeToNode(polygonNode, "gis-oid", featureId);

            foreach (var additionalAttribute in additionalAttributes)
            {
                XmlTools.AddAttributeToNode(polygonNode, additionalAttribute.Key, additionalAttribute.Value);
            }

            foreach (var additionalChildNode in additionalChildNodes)
            {
                XmlTools.CreateChildNodeWithValue(xmlDocument, polygonNode, additionalChildNode.Key, additionalChildNode.Value);
            }

            AddLineString(polygonNode, mainGeometry, segmentClass);

            // Null and empty both mean the polygon has no holes. The line-string and interior-ring
            // calls always pass null.
            if (innerRings == null || innerRings.Length < 1)
            {
                return;
            }

            foreach (var innenring in innerRings)
            {
                var innenGeometry = xmlDocument.CreateElement("inner_ring");
                polygonNode.AppendChild(innenGeometry);
                // Hole points carry the same segment class as the outer points.
                AddLineString(innenGeometry, innenring, segmentClass);
            }

        }

        /// <summary>
        /// Writes one point element per coordinate in stored order, so a closed ring repeats its
        /// first point at the end.
        /// </summary>
        private void AddLineString(XmlNode parent, LineString lineString, int segmentClass)
        {
            foreach (var coordinate in lineString.Coordinates)
            {
                AddPointText(parent, coordinate, segmentClass);
            }
        }

        /// <summary>
        /// Only X and Y are written, each formatted by ConversionTools.FormatDouble with length 3.
        /// Any Z value is dropped.
        /// </summary>
        private void AddPointText(XmlNode parent, Coordinate shapePoint, int segmentClass)
        {
            var pointNode = parent.OwnerDocument.CreateElement("point");
            parent.AppendChild(pointNode);
            XmlTools.AddAttributeToNode(pointNode, "x", ConversionTools.FormatDouble(shapePoint.X, 3));
            XmlTools.AddAttributeToNode(pointNode, "y", ConversionTools.FormatDouble(shapePoint.Y, 3));
            XmlTools.AddAttributeToNode(pointNode, "segmenttype", segmentClass);
        }
    }
}
