/*
 * Writes KontrollquerschnittDO geometries to control_section_N.xml files under a control_sections
 * group. It relies on the base defaults for filtering, segment class 0 and keeping holes inside
 * their polygons.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class ControlSectionExporter : PolygonExporter<KontrollquerschnittDO>
    {
        private const string ControlSectionFileName = "control_section";

        public ControlSectionExporter(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
        {

        }

        public override string FilePrefix
        {
            get
            {
                return ControlSectionFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "control_sections";
            }
        }

        /// <summary>
        /// The entity name is written as control_section-id, alongside the gis-oid taken from the
        /// entity Id.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(KontrollquerschnittDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            result.Add("control_section-id", entity.Name);

            return result;
        }

    }
}
