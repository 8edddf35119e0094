/*
 * Defines two exporters over Abflusshindernis2DDO that both write to the fills group.
 * BuildingAsElevationExporter writes each polygon part with its holes to
 * buildings_elevation_N.xml, tagging it with z_pert 3. BuildingAsElevationExporterInnerRings
 * writes only the holes, each as its own polygon, to buildings_elevation_interior_rings_N.xml with
 * z_pert 0. Both set z_pert_is_absolute to 0, and each produces its own file series when its
 * AddPolygoGroupText is called.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class BuildingAsElevationExporter : PolygonExporter<Abflusshindernis2DDO>
    {
        private const string BuildingsAsElevationFileName = "buildings_elevation";

        public BuildingAsElevationExporter(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
        {

        }

        public override string FilePrefix
        {
            get
            {
                return BuildingsAsElevationFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "fills";
            }
        }

        public override bool AddInteriorRingsToPolygons
        {
            get
            {
                /* 2D-Gebäude sollen alle modelliert werden, 
                 * im FogPro Modell werden innere Ringe aktuell nicht beachtet
                 */
                return true; 
            }
        }

        /// <summary>
        /// Adds z_pert and z_pert_is_absolute to the new base dictionary, so every building polygon
        /// carries the same fixed values whatever the entity holds.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(Abflusshindernis2DDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            result.Add("z_pert", ConversionTools.FormatDouble(3));
            result.Add("z_pert_is_absolute", "0");

            return result; 

        }
    }

    /// <summary>
    /// InteriorRingMode makes the base class emit only the holes of multipolygons, while
    /// line-string geometry is still written whole.
    /// </summary>
    internal class BuildingAsElevationExporterInnerRings : PolygonExporter<Abflusshindernis2DDO>
    {
        private const string BuildingsAsElevationInteriorRingsFileName = "buildings_elevation_interior_rings";

        public BuildingAsElevationExporterInnerRings(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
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
                return BuildingsAsElevationInteriorRingsFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "fills";
            }
        }
        

        /// <summary>
        /// The entity is not read, and every hole polygon gets z_pert 0 instead of the 3 used by
        /// the class above.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(Abflusshindernis2DDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            result.Add("z_pert", ConversionTools.FormatDouble(0));
            result.Add("z_pert_is_absolute", "0");

            return result;
        }
    }
}
