/*
 * Exports DetailgebietDO polygons with interior rings, using the file prefix
 * special_resolution_zone and the group type resolution_areas. Three attributes are added per
 * zone: triangle_target_area, generalization_distance and output_spacing.
 */
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;

namespace FogProModule.ModelGeneration.PolygonExporters;

internal class SpecialResolutionZoneExporter : PolygonExporter<DetailgebietDO>
{
    private const string SpecialResolutionZoneFileName = "special_resolution_zone";

    public SpecialResolutionZoneExporter(ExtranSystem extranSystem,
                                         SpatialReference spatialReference)
        : base(extranSystem, spatialReference)
    {
    }

    public override string FilePrefix => SpecialResolutionZoneFileName;

    public override string GroupType => "resolution_areas";

    public override bool AddInteriorRingsToPolygons => true;

    protected override Dictionary<string, string> GetAdditionalAttributes(DetailgebietDO entity)
    {
        // The base attributes come first; Add throws if they already contain one of the three keys
        // added below.
        var attributes = base.GetAdditionalAttributes(entity);

        attributes.Add("triangle_target_area", ConversionTools.FormatDouble(entity.GewuenschteZellgroesse));
        attributes.Add("generalization_distance", ConversionTools.FormatDouble(entity.Generalisierungslaenge));
        attributes.Add("output_spacing", ConversionTools.FormatDouble(entity.AbstandStuetzpunkte));

        return attributes;
    }
}
