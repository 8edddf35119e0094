/*
 * Configures the export of Modellgrenze2DDO entities to boundary_N.xml files under a group of type
 * boundaries. The segment class mapping is passed unchanged to PolygonExporterWithSegmentClass.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class ModelBoundaryExporter : PolygonExporterWithSegmentClass<Modellgrenze2DDO>
    {
        private const string BoundaryFileName = "boundary";

        public override string FilePrefix
        {
            get
            {
                return BoundaryFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "boundaries";
            }
        }
        public ModelBoundaryExporter(ExtranSystem extranSystem, SpatialReference spatialReference, Dictionary<string, int> segmentclassMapping) : base(extranSystem, spatialReference, segmentclassMapping)
        {
        }
    }
}
