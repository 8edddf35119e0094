/*
 * Configures the export of BruchkanteDO entities to breaklines_N.xml files under a group of type
 * streets. Segment classes come from PolygonExporterWithSegmentClass, to which the constructor
 * passes segmentClassMapping unchanged.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class BreaklineExporter : PolygonExporterWithSegmentClass<BruchkanteDO>
    {
        private const string BreaklinesFileName = "breaklines";

        public BreaklineExporter(ExtranSystem extranSystem, SpatialReference spatialReference, Dictionary<string, int> segmentClassMapping) : base(extranSystem, spatialReference, segmentClassMapping)
        { 
        }

        public override string FilePrefix
        {
            get
            { 
                return BreaklinesFileName;
            }
        }

        public override string GroupType
        {
            get
            { 
                return "streets";
            }
        }
    }
}
