/*
 * Configures the export of RandbedingungDO entities to boundary_condition_N.xml files under a
 * group of type boundary_conditions. Segment class handling comes from
 * PolygonExporterWithSegmentClass.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class BoundaryConditionExporter : PolygonExporterWithSegmentClass<RandbedingungDO>
    {
        private const string BoundaryConditionFileName = "boundary_condition";

        /// <summary>
        /// The mapping is passed to the base unchanged; this class never reads it.
        /// </summary>
        public BoundaryConditionExporter(ExtranSystem extranSystem, SpatialReference spatialReference,
            Dictionary<string, int> segmentClassMapping) : base(extranSystem, spatialReference, segmentClassMapping)
        {
        }

        public override string FilePrefix
        {
            get
            {
                return BoundaryConditionFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "boundary_conditions";
            }
        }
    }
}
