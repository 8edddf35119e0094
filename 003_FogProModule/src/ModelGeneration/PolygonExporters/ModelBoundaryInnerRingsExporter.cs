/*
 * Configures PolygonExporterWithSegmentClass for Modellgrenze2DDO so that it writes the interior
 * rings of model boundaries, using the file prefix boundary_interior_rings and the group type
 * inner_rings_of_boundaries. Segment class names are resolved through the mapping passed to the
 * constructor.
 */
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;

namespace FogProModule.ModelGeneration.PolygonExporters;

internal class ModelBoundaryInnerRingsExporter : PolygonExporterWithSegmentClass<Modellgrenze2DDO>
{
    private const string BoundaryInteriorRingsFileName = "boundary_interior_rings";

    public override string FilePrefix => BoundaryInteriorRingsFileName;

    public override string GroupType => "inner_rings_of_boundaries";

    public override bool InteriorRingMode => true;

    public ModelBoundaryInnerRingsExporter(ExtranSystem extranSystem,
                                           SpatialReference spatialReference,
                                           Dictionary<string, int> segmentclassMapping)
        : base(extranSystem, spatialReference, segmentclassMapping)
    {
    }
}
