// Stands in for ArcGIS.Core.Data.QueryFilter and SpatialQueryFilter of the ArcGIS Pro SDK: which rows a search returns.
using System.Collections.Generic;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    public class QueryFilter
    {
        /// <summary>An SQL condition; it goes to SQLite as it is.</summary>
        public string WhereClause { get; set; } = string.Empty;

        /// <summary>Only these object ids, if any are given.</summary>
        public IReadOnlyList<long> ObjectIDs { get; set; } = new List<long>();

        /// <summary>The fields to read; all fields are always read here.</summary>
        public string SubFields { get; set; } = "*";

        /// <summary>SQL put after the condition, such as ORDER BY.</summary>
        public string PostfixClause { get; set; } = string.Empty;
    }

    public class SpatialQueryFilter : QueryFilter
    {
        public Geometry FilterGeometry { get; set; }

        public SpatialRelationship SpatialRelationship { get; set; } = SpatialRelationship.Intersects;
    }
}
