/*
 * Exports Abflusshindernis2DDO buildings as polygons with their holes under a houses group in
 * buildings_N.xml files, with every point given segment class 1. Each polygon gets the entity name
 * as an attribute, plus one runoff_from child for each entry the constructor's map links to that
 * name.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Geometry;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ModelGeneration.PolygonExporters
{
    internal class BuildingsExporter : PolygonExporter<Abflusshindernis2DDO>
    {
        private const string BuildingsFileName = "buildings";

        /// <summary>
        /// Maps a building name to the set of values written as runoff_from children. It may be
        /// null, in which case no such children are added.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _runoffLinksHystemAreas; 

        public BuildingsExporter(ExtranSystem extranSystem, SpatialReference spatialReference, Dictionary<string, HashSet<string>> runoffLinksHystemAreas)
            : base(extranSystem, spatialReference)
        {
            _runoffLinksHystemAreas = runoffLinksHystemAreas; 
        }

        public override string FilePrefix
        {
            get
            {
                return BuildingsFileName;
            }
        }

        public override string GroupType
        {
            get
            {
                return "houses";
            }
        }

        protected override int GetSegmentclass(Abflusshindernis2DDO entity)
        {
            return 1; 
        }

        /// <summary>
        /// A null or empty name adds no name attribute at all rather than an empty one.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalAttributes(Abflusshindernis2DDO entity)
        {
            var result = base.GetAdditionalAttributes(entity); 

            var name = entity.Name; 
            if(!String.IsNullOrEmpty(name))
            {
                result.Add("name", name); 
            }

            return result; 
        }

        protected override List<KeyValuePair<string, string>> GetAdditionalChildNodes(Abflusshindernis2DDO entity)
        {
            var result = base.GetAdditionalChildNodes(entity); 

            var name = entity.Name; 
            // Example: the name G1 mapped to {A, B} gives two runoff_from elements, A and B, in
            // the set's enumeration order. A name missing from the map or mapped to an empty set
            // gives none.
            if (!String.IsNullOrEmpty(name) && _runoffLinksHystemAreas != null && _runoffLinksHystemAreas.ContainsKey(name) && _runoffLinksHystemAreas[name].Count > 0) 
            {
                foreach(var hystemArea in _runoffLinksHystemAreas[name])
                {
                    result.Add(new KeyValuePair<string, string>("runoff_from", hystemArea)); 
                }
            }

            return result; 
        }
    }
}
