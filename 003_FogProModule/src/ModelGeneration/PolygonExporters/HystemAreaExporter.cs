/*
 * Exports FlaecheDO areas marked as 2D to hystem_area_N.xml under a hystem_areas group. Each
 * polygon keeps its holes and carries the area name as hystem-id. Areas whose names are in the set
 * passed to the constructor are left out.
 */
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class HystemAreaExporter : PolygonExporter<FlaecheDO>
    {
        /// <summary>
        /// Names of the areas to exclude; a null set excludes none.
        /// </summary>
        private readonly HashSet<string> _hystemAreasVia2DBuilding;

        public HystemAreaExporter(ExtranSystem extranSystem, SpatialReference spatialReference, HashSet<string> hystemAreasVia2DBuildings) : base(extranSystem, spatialReference)
        {
            _hystemAreasVia2DBuilding = hystemAreasVia2DBuildings; 
        }

        public override string FilePrefix
        {
            get
            {
                return "hystem_area"; 
            }
        }

        public override string GroupType
        {
            get
            {
                return "hystem_areas";
            }
        }

        public override bool AddInteriorRingsToPolygons
        {
            get
            {
                /* hystemFlächen sollen alle modelliert werden, aktuell im FogPro Modell werden innere Ringe aktuell nicht beachtet  */
                return true; 
            }
        }

        /// <summary>
        /// An entity passes only if it has non-empty geometry, Flaeche2D is true and its name is
        /// not in the exclusion set. The checks run in that order and stop at the first one that
        /// fails.
        /// </summary>
        protected override bool MustConsiderEntity(FlaecheDO entity)
        {
            if(!base.MustConsiderEntity(entity))
            {
                return false; 
            }

            if(!entity.Flaeche2D)
            {
                return false; 
            }

            if(_hystemAreasVia2DBuilding != null && _hystemAreasVia2DBuilding.Contains(entity.Name))
            { 
                return false; 
            }
            return true;
        }

        protected override Dictionary<string, string> GetAdditionalAttributes(FlaecheDO entity)
        {
            var result = base.GetAdditionalAttributes(entity);

            result.Add("hystem-id", entity.Name); 
 
            return result; 
        }

    }
}
