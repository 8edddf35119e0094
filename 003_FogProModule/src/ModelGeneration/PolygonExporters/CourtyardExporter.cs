/*
 * Exports only the holes of Abflusshindernis2DDO multipolygons, each as its own polygon, to
 * building_interor_rings_N.xml under a courtyards group; the exterior outlines are not written.
 * Every point gets segment class 1, and line-string geometries are still written whole.
 */
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class CourtyardExporter : PolygonExporter<Abflusshindernis2DDO>
    {
        private const string BuildingsInteriorRingsFileName = "building_interor_rings";

        public CourtyardExporter(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
        {

        }

        public override bool InteriorRingMode
        {
            get
            {
                return true;
            }
        }
        

        public override string FilePrefix
        {
            get
            {
                return BuildingsInteriorRingsFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "courtyards";
            }
        }

        protected override int GetSegmentclass(Abflusshindernis2DDO entity)
        {
            return 1;
        }
    }
}
