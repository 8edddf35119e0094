/*
 * Turns the parameter set and the system's data into a model definition directory for the 2D model
 * generator. Export first validates the data and gives segment and ground classes numeric ids by
 * name, then recreates the "<name>.def" directory and fills it in a fixed order: table.xml with
 * the classes, the polygon files from exporters chosen by parameter flags, polyg.xml listing those
 * files, and city.xml. The id maps, the directory path, the collected polygon file names and the
 * runoff link sets are shared fields, so the steps must run in this order. If any write step
 * throws, the whole directory is deleted and the exception is passed on.
 */
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using FogProModule.Exceptions;
using FogProModule.ModelGeneration.PolygonExporters;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Path = System.IO.Path;

namespace FogProModule.ModelGeneration;

internal class ModelDefinitionExporter
{
    private readonly ExtranSystem _extranSystem;
    private ModellgeneratorparametersatzDO _parametersatz;

    private readonly SpatialReference _spatialReference;

    /// <summary>
    /// Segment class ids start at 2 because ids 0 and 1 go to the two default segment classes that
    /// AddSegmentClasses writes first.
    /// </summary>
    private Dictionary<string, int> _segmentClassIdByName;
    /// <summary>
    /// The standard ground class always maps to 0, and all other ground classes are numbered from
    /// 1.
    /// </summary>
    private Dictionary<string, int> _groundClassIdByName;

    private string _modelDefinitionPath;
    /// <summary>
    /// Filled by ExportPolygons and read by ExportPolygFile, so polyg.xml lists only files from the
    /// current run.
    /// </summary>
    private List<string> _polygonFileNames = new();

    /// <summary>
    /// Maps a building name to the names of the areas whose 2D runoff goes to it. It holds data
    /// only after PrepareRunoffLinksFromHystemAreas has run; otherwise it keeps its empty initial
    /// instance.
    /// </summary>
    private Dictionary<string, HashSet<string>> _runoffLinksHystemAreas = new();
    /// <summary>
    /// Every area name that appears in any runoff link. HystemAreaExporter receives it, so it gets
    /// this set, or the empty initial one if the links were never prepared.
    /// </summary>
    private HashSet<string> _hystemAreasVia2DBuildings = new();

    /// <summary>
    /// Strickler values whose magnitude is at or below this are treated as zero in
    /// ConvertStricklerToManning.
    /// </summary>
    private const double ABS_ZERO = 1E-12;

    private const string BoundaryConditionFileName = "boundary_condition";
    private const string BoundaryInteriorRingsFileName = "boundary_interior_rings";
    private const string BuildingsFileName = "buildings";
    private const string BuildingsInteriorRingsFileName = "building_interor_rings";
    private const string BuildingsAsElevationFileName = "buildings_elevation";
    private const string BuildingsAsElevationInteriorRingsFileName = "buildings_elevation_interior_rings";
    private const string BreaklinesFileName = "breaklines";
    private const string MeasuresFileName = "measures";
    private const string MeasuresInteriorRingsFileName = "measures_interior_rings";
    private const string GroundtypeAreaFileName = "groundtype_area";
    private const string HystemRoadFileName = "hystem_area_road";
    private const string HystemGreenFileName = "hystem_area_green";
    private const string HystemBuildingFileName = "hystem_area_building";
    private const string HystemWaterFileName = "hystem_area_water";
    private const string SpecialResolutionZoneFileName = "special_resolution_zone";
    private const string ControlSectionFileName = "control_section";
    private const string PolygFilename = "polyg.xml";
    private const string CityFilename = "city.xml";
    private const string TableFilename = "table.xml";
    private const string HystemAreaRisoSimName = "hystem_areas";

    public ModelDefinitionExporter(ExtranSystem extranSystem, ModellgeneratorparametersatzDO parametersatz)
    {
        _extranSystem = extranSystem;
        _parametersatz = parametersatz;

        // Read once here and handed to every polygon exporter and to the city exporter.
        _spatialReference = ProjectRepository.Instance.CurrentProject.SpatialReference;
    }

    public void Export()
    {
        // Validation runs before anything touches disk, so invalid data leaves no directory
        // behind.
        var modelDefinitionValidator = new ModelDefinitionValidator(_extranSystem, _parametersatz);

        if (!modelDefinitionValidator.Validate())
        {
            throw new ValidationException(Resources.ValidierungNichtErfolgreich);
        }

        // Ids follow list order. For example, segment classes "A" and "B" get 2 and 3. A duplicate
        // name throws here, before the directory exists.
        _segmentClassIdByName  = CreateMapping<SegmentklasseDO>(2);
        // Example: classes Std, Sand and Grass, with Std as the standard class, give Sand=1 and
        // Grass=2. The next line adds Std=0, because CreateMapping skipped it without using up an
        // id.
        _groundClassIdByName   = CreateMapping<Bodenklasse2DDO>(1, _parametersatz.StandardBodenklasse2D);
        _groundClassIdByName[_parametersatz.StandardBodenklasse2D] = 0;

        // Sets _modelDefinitionPath, which every later step writes into, so this must come before
        // the try block.
        CreateModelDefinitionDirectory(_parametersatz.NameModellVerzeichnis);

        try
        {
            // Polygon files must come before polyg.xml, because ExportPolygFile lists the names
            // that ExportPolygons collects.
            ExportTableFile();
            ExportPolygons();
            ExportPolygFile();
            ExportCityFile();
        }
        catch
        {
            // Removes the partly written definition so no incomplete directory remains; the bare
            // throw keeps the original exception and stack trace.
            Directory.Delete(_modelDefinitionPath, recursive: true);
            throw;
        }
    }

    private void CreateModelDefinitionDirectory(string name)
    {
        // Example: the name "Model1" gives "<Workspace2D>/Model1.def".
        var modelDefinitionDirectory = Path.Combine(ProjectRepository.Instance.CurrentProject.Workspace2D, name + ".def");

        if (Directory.Exists(modelDefinitionDirectory))
        {
            // Deleted recursively so files left from an earlier run cannot mix into the new
            // definition.
            Directory.Delete(modelDefinitionDirectory, true);
        }

        Directory.CreateDirectory(modelDefinitionDirectory);

        _modelDefinitionPath = modelDefinitionDirectory;
    }

    private void ExportTableFile()
    {
        var path     = Path.Combine(_modelDefinitionPath, TableFilename);

        var document = new XmlDocument();
        var rootNode = document.CreateElement("RisoSim_table");
        document.AppendChild(rootNode);

        AddGroundclasses(rootNode);
        AddSegmentClasses(rootNode);

        EncodingProvider.SaveToFileWithEnconcoding(document, rootNode, path);
    }

    private void AddGroundclasses(XmlNode parent)
    {
        var parentNode = parent.OwnerDocument.CreateElement("groundclasses");
        parent.AppendChild(parentNode);

        foreach (var groundClass
                 in _extranSystem.GetList<Bodenklasse2DDO>())
        {
            // Every ground class has a map entry, including the standard class with id 0. A class
            // added after the mapping was built would throw KeyNotFoundException here.
            var classId = _groundClassIdByName[groundClass.Name];

            var node = parent.OwnerDocument.CreateElement("class");
            parentNode.AppendChild(node);

            XmlTools.AddAttributeToNode(node, "num", classId);

            // A fixed roughness becomes one manning attribute. A depth-dependent class instead
            // gets one manning_by_waterlevel child per table row, with the water level at 4
            // decimals and Manning at 5.
            if (!groundClass.IstTiefenabhaengig)
            {
                var valueInStrickler = groundClass.ManningStricklerBeiwert;
                var valueInManning = ConvertStricklerToManning(valueInStrickler);
                XmlTools.AddAttributeToNode(node, "manning", ConversionTools.FormatDouble(valueInManning, 5));
            }
            else
            {
                foreach (var kvp in groundClass.Tabelle)
                {
                    var childNode = node.OwnerDocument.CreateElement("manning_by_waterlevel");
                    node.AppendChild(childNode);

                    XmlTools.AddAttributeToNode(childNode, "waterlevel", ConversionTools.FormatDouble(kvp.Key, 4));
                    var valueInManning = ConvertStricklerToManning(kvp.Value);
                    XmlTools.AddAttributeToNode(childNode, "manning", ConversionTools.FormatDouble(valueInManning, 5));
                }
            }
        }
    }

    /// <summary>
    /// Manning n is the reciprocal of the Strickler value, so 40 gives 0.025. Values within
    /// ABS_ZERO of zero return 999999.99 instead of dividing by zero.
    /// </summary>
    private double ConvertStricklerToManning(double strickler)
    {
        if (Math.Abs(strickler) > ABS_ZERO)
        {
            return 1.0 / strickler;
        }

        return 999999.99;
    }

    private void AddSegmentClasses(XmlNode parent)
    {
        var parentNode = parent.OwnerDocument.CreateElement("segmentclasses");
        parent.AppendChild(parentNode);

        // The two default classes 0 and 1 are overflow edges with heights 0 and 10000. They are
        // written before the user classes, which is why user segment ids start at 2.
        AddDefaultSegmentClass(parentNode, 0, 0);
        AddDefaultSegmentClass(parentNode, 1, 10000);


        foreach (var segmentClass
                 in _extranSystem.GetList<SegmentklasseDO>())
        {
            var node = parent.OwnerDocument.CreateElement("class");
            parentNode.AppendChild(node);

            var classId = _segmentClassIdByName[segmentClass.Name];
            XmlTools.AddAttributeToNode(node, "num", classId);

            // The enum's integer value is written as the boundary type code.
            XmlTools.AddAttributeToNode(node, "boundarytype", (int)segmentClass.Typ);

            // Inflow and variable water line classes are time dependent. They get
            // time_series_tuple children, with the time key written in seconds (for example, a key
            // of 1:30 min gives 90). All other types carry one value with 3 decimals.
            if (segmentClass.Typ is not (ESegmentklasse.Einlauf or ESegmentklasse.WasserlinieVeraenderlich))
            {
                XmlTools.AddAttributeToNode(node, "value", ConversionTools.FormatDouble(segmentClass.Wert, 3));
            }
            else
            {
                foreach (var kvp in segmentClass.Zeitreihe)
                {
                    var childNode = node.OwnerDocument.CreateElement("time_series_tuple");
                    node.AppendChild(childNode);

                    XmlTools.AddAttributeToNode(childNode, "time", ConversionTools.FormatDouble(kvp.Key.TotalSeconds, 3));
                    XmlTools.AddAttributeToNode(childNode, "value", ConversionTools.FormatDouble(kvp.Value, 3));
                }
            }
        }
    }

    private void AddDefaultSegmentClass(XmlNode segmentClassesNode, int id, double overflowHeight)
    {
        var node = segmentClassesNode.OwnerDocument.CreateElement("class");
        segmentClassesNode.AppendChild(node);
        XmlTools.AddAttributeToNode(node, "num", id);

        // 0 = Überlaufkante
        XmlTools.AddAttributeToNode(node, "boundarytype", 0);
        XmlTools.AddAttributeToNode(node, "value", ConversionTools.FormatDouble(overflowHeight, 3));
    }

    private void ExportPolygons()
    {
        var polygonExporterList = GetPolygonExporters();

        // Cleared so that a second Export on the same instance does not list files twice.
        _polygonFileNames.Clear();

        foreach (var exporter in polygonExporterList)
        {
            // Each exporter gets the directory path and returns file names. They are appended in
            // exporter order, which becomes the order of the file elements in polyg.xml.
            _polygonFileNames.AddRange(exporter.AddPolygoGroupText(_modelDefinitionPath));
        }
    }

    private List<IPolygonExporter> GetPolygonExporters()
    {
        // The model boundary and its inner rings are always included; every other exporter depends
        // on a parameter flag.
        var polygonExporterList = new List<IPolygonExporter>
        {
            new ModelBoundaryExporter(_extranSystem, _spatialReference, _segmentClassIdByName),
            new ModelBoundaryInnerRingsExporter(_extranSystem, _spatialReference, _segmentClassIdByName)
        };

        if (_parametersatz.Randbedingungen)
        {
            polygonExporterList.Add(new BoundaryConditionExporter(_extranSystem, _spatialReference, _segmentClassIdByName));
        }

        if (_parametersatz.Gebaeude)
        {
            // Buildings are written either as raised terrain or as obstacles. Only the obstacle
            // variant uses the runoff links.
            if (_parametersatz.GebaeudeAlsErhoehung)
            {
                polygonExporterList.Add(new BuildingAsElevationExporter(_extranSystem, _spatialReference));
                polygonExporterList.Add(new BuildingAsElevationExporterInnerRings(_extranSystem, _spatialReference));
            }
            else
            {
                if (_parametersatz.Abflussbildung_2D)
                {
                    // This replaces the runoff link fields with new instances, so it has to run
                    // before BuildingsExporter and HystemAreaExporter are built from those fields.
                    PrepareRunoffLinksFromHystemAreas();
                }

                polygonExporterList.Add(new BuildingsExporter(_extranSystem, _spatialReference, _runoffLinksHystemAreas));
                polygonExporterList.Add(new CourtyardExporter(_extranSystem, _spatialReference));
            }
        }

        if (_parametersatz.Bruchkanten)
        {
            polygonExporterList.Add(new BreaklineExporter(_extranSystem, _spatialReference, _segmentClassIdByName));
        }

        if (_parametersatz.Massnahmen)
        {
            polygonExporterList.Add(new FillsExporter(_extranSystem, _spatialReference));
            polygonExporterList.Add(new FillsExporterInnerRings(_extranSystem, _spatialReference));
        }

        // Ground type areas are always exported and use the ground class ids, where the standard
        // class is 0.
        polygonExporterList.Add(new GroundtypeAreaExporter(_extranSystem, _spatialReference, _groundClassIdByName));

        if (_parametersatz.Abflussbildung_2D)
        {
            polygonExporterList.Add(new HystemAreaExporter(_extranSystem, _spatialReference, _hystemAreasVia2DBuildings));
        }

        if (_parametersatz.Detailgebiete)
        {
            polygonExporterList.Add(new SpecialResolutionZoneExporter(_extranSystem, _spatialReference));
        }

        if (_parametersatz.Kontrollquerschnitte)
        {
            polygonExporterList.Add(new ControlSectionExporter(_extranSystem, _spatialReference));
        }

        return polygonExporterList;
    }

    private void ExportPolygFile()
    {
        var file = Path.Combine(_modelDefinitionPath, PolygFilename);

        if (File.Exists(file))
        {
            File.Delete(file);
        }

        var document = new XmlDocument();
        var rootNode = document.CreateElement("RISURSIM");
        document.AppendChild(rootNode);

        var spatialReference = ProjectRepository.Instance.CurrentProject.SpatialReference;

        // The spatial reference name and code are written only when the project has one; the file
        // list is written either way.
        if (spatialReference != null)
        {
            XmlTools.CreateChildNodeWithValue(document, rootNode, "spatial_reference_name", spatialReference.Name);
            XmlTools.CreateChildNodeWithValue(document, rootNode, "spatial_reference_code", spatialReference.Wkid);
        }

        var combinationNode = document.CreateElement("RisoDGMInputCombination");
        rootNode.AppendChild(combinationNode);

        foreach (var filepath in _polygonFileNames)
        {
            var fileNode = document.CreateElement("file");
            combinationNode.AppendChild(fileNode);

            fileNode.InnerText = filepath;
        }

        EncodingProvider.SaveToFileWithEnconcoding(document, rootNode, file);
    }

    private void ExportCityFile()
    {
        var exporter = new CityFileExporter(_extranSystem, _modelDefinitionPath, _spatialReference);

        // The road inlet flag controls whether inlets go into city.xml.
        exporter.Export(_parametersatz.Strasseneinlaeufe);
    }

    /// <summary>
    /// Gives consecutive ids in GetList order, starting at startIndex. A skipped name uses up no
    /// id. A repeated name throws InvalidOperationException with a localized message naming the
    /// entity and its table.
    /// </summary>
    private Dictionary<string, int> CreateMapping<T>(int startIndex, string nameToSkip = null)
        where T : BusinessEntity
    {
        var mapping = new Dictionary<string, int>();

        foreach (var businessEntity in _extranSystem.GetList<T>())
        {
            var name =  businessEntity.Name;
            if (nameToSkip != null && nameToSkip == name)
            {
                continue;
            }

            if (mapping.ContainsKey(name))
            {
                throw new InvalidOperationException(GetMessageForDuplicate(businessEntity));
            }

            mapping[name] = startIndex++;
        }

        return mapping;
    }

    private string GetMessageForDuplicate(BusinessEntity entity)
    {
        // Any entity that is not a segment class gets the 2D ground class table as its hint.
        var hint = entity is SegmentklasseDO
            ? Resources.Segmentklasse
            : Resources.Bodenklasse2D;

        return string.Format(Resources.NichtEindeutigerNameInTabelle, entity.Name, hint);
    }

    private void PrepareRunoffLinksFromHystemAreas()
    {
        // New instances on every call, so links from an earlier call do not carry over.
        _runoffLinksHystemAreas = new Dictionary<string, HashSet<string>>();
        _hystemAreasVia2DBuildings = new HashSet<string>();

        // Only areas marked as 2D areas that reference a building are collected.
        var hystemAreas2DToBuilding = _extranSystem.GetList<FlaecheDO>(f => f.Flaeche2D && f.Abfluss_2D_an_GebaeudeRef != null);

        foreach (var hystemArea in hystemAreas2DToBuilding)
        {
            var building = hystemArea.Abfluss_2D_an_Gebaeude;
            var nameHystemArea = hystemArea.Name;
            // Areas without a name are skipped, so they appear in neither the link map nor the
            // area set.
            if (string.IsNullOrEmpty(nameHystemArea))
            {
                continue;
            }

            // Groups area names by building. For example, areas F1 and F2 that both drain to
            // building G1 give G1 → {F1, F2}, and F1 and F2 are added to the area set; the sets
            // drop repeated names.
            if (!_runoffLinksHystemAreas.ContainsKey(building))
            {
                _runoffLinksHystemAreas[building] = new HashSet<string>();
            }
            _runoffLinksHystemAreas[building].Add(nameHystemArea);

            _hystemAreasVia2DBuildings.Add(nameHystemArea);
        }
    }
}
