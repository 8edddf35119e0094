/*
 * Exports FlaecheDO areas that have a 2D ground class to groundtype_area_N.xml under a groundtypes
 * group. The class name is replaced by a numeric id looked up in the map passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class GroundtypeAreaExporter : PolygonExporter<FlaecheDO>
    {
        private const string GroundtypeAreaFileName = "groundtype_area";

        private readonly Dictionary<string, int> _groundTypeIdByName;

        public GroundtypeAreaExporter(ExtranSystem extranSystem, SpatialReference spatialReference, Dictionary<string, int> groundTypeIdByName) : base(extranSystem, spatialReference)
        {
            _groundTypeIdByName = groundTypeIdByName;
        }

        /// <summary>
        /// Areas with a null or empty Bodenklasse2D are filtered out here, so
        /// GetAdditionalAttributes never sees them.
        /// </summary>
        protected override bool MustConsiderEntity(FlaecheDO entity)
        {
            if (!base.MustConsiderEntity(entity))
            {
                return false;
            }

            return (!String.IsNullOrEmpty(entity.Bodenklasse2D));
        }

        public override string FilePrefix
        {
            get
            {
                return GroundtypeAreaFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "groundtypes";
            }
        }

        /// <summary>
        /// Example: Bodenklasse2D Sand, with the lookup holding Sand mapped to 4, gives groundtype
        /// 4. A class missing from the lookup throws, which ends the whole export, though files
        /// already saved by AddPolygoGroupText stay on disk.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(FlaecheDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            if (!_groundTypeIdByName.ContainsKey(entity.Bodenklasse2D))
            {
                throw new Exception($"2D-Bodenklasse {entity.Bodenklasse2D} in {entity.GetDisplayName()} {entity.Name} existiert nicht");
            }

            var id = _groundTypeIdByName[entity.Bodenklasse2D];

            result.Add("groundtype", Convert.ToString(id)); 

            return result;
        }
    }
}
