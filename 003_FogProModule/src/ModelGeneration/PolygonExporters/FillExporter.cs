/*
 * Defines two exporters over GelaendeaenderungDO, both writing to the fills group. FillsExporter
 * writes each polygon part with its holes to measures_N.xml and takes the height change and the
 * absolute flag from the entity. FillsExporterInnerRings writes each hole as a separate polygon to
 * measures_interior_rings_N.xml, with both values fixed at 0.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class FillsExporter : PolygonExporter<GelaendeaenderungDO>
    {
        private const string MeasuresFileName = "measures";

        public FillsExporter(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
        {

        }

        public override bool AddInteriorRingsToPolygons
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
                return MeasuresFileName;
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
        /// Hoehenaenderung becomes z_pert through ConversionTools.FormatDouble. Absolut is
        /// converted with Convert.ToInt32 and written as its decimal text, so the flag appears as a
        /// number.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(GelaendeaenderungDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            var height = entity.Hoehenaenderung;
            int absolute = Convert.ToInt32(entity.Absolut);

            result.Add("z_pert", ConversionTools.FormatDouble(height));
            result.Add("z_pert_is_absolute", Convert.ToString(absolute));

            return result;
        }
    }

    internal class FillsExporterInnerRings : PolygonExporter<GelaendeaenderungDO>
    {
        private const string MeasuresInteriorRingsFileName = "measures_interior_rings";

        public FillsExporterInnerRings(ExtranSystem extranSystem, SpatialReference spatialReference) : base(extranSystem, spatialReference)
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
                return MeasuresInteriorRingsFileName;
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
        /// The entity is not read: every hole polygon gets z_pert 0 and z_pert_is_absolute 0,
        /// whatever the surrounding measure specifies.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(GelaendeaenderungDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            result.Add("z_pert", ConversionTools.FormatDouble(0));
            result.Add("z_pert_is_absolute", Convert.ToString(0));

            return result;
        }
    }
}
