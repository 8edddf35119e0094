// Stands in for the vector tools of the ArcGIS Pro geoprocessing toolboxes (analysis, conversion, management) that 003 runs, computed with NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Triangulate;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using Polygon = NetTopologySuite.Geometries.Polygon;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    internal static class VectorTools
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>analysis.Clip: in_features, clip_features, out_feature_class[, cluster_tolerance]. Keeps the parts of the input inside the clip polygons.</summary>
        public static void Clip(GPTool tool)
        {
            // The cluster_tolerance argument (Arg 3) is never read here, so unlike ArcGIS Clip no
            // vertices are snapped together within a tolerance.
            using var input = tool.OpenFeatureClass(tool.Arg(0));
            using var clip = tool.OpenFeatureClass(tool.Arg(1));
            var clipShape = UnionAll(GPTool.ReadFeatures(clip).Where(r => r.Shape != null && r.Shape.Dimension == Dimension.Surface).Select(r => r.Shape));
            var prepared = PreparedGeometryFactory.Prepare(clipShape);
            using var definition = input.GetDefinition();
            using var output = tool.CreateOutput(tool.Arg(2), definition.GetShapeType(), definition.GetSpatialReference(), GPTool.AttributeFields(input));
            var rows = new List<(NtsGeometry, IDictionary<string, object>)>();
            foreach (var record in GPTool.ReadFeatures(input).Where(r => r.Shape != null))
            {
                if (!prepared.Intersects(record.Shape))
                {
                    continue;
                }
                rows.Add((prepared.Contains(record.Shape) ? record.Shape : Overlay(record.Shape, clipShape, SpatialFunction.Intersection), record.Values));
            }
            GPTool.Insert(output, rows);
        }

        /// <summary>analysis.Intersect: in_features ("a;b;..."), out_feature_class[, join_attributes ALL|NO_FID|ONLY_FID]. One feature for each overlap of features of all inputs.</summary>
        public static void Intersect(GPTool tool)
        {
            var inputs = tool.ArgPaths(0).Select(tool.OpenFeatureClass).ToList();
            try
            {
                if (inputs.Count < 1)
                {
                    throw new InvalidOperationException("Intersect needs input features.");
                }
                // Only join_attributes is read: the cluster_tolerance and output_type arguments of
                // ArcGIS Intersect are ignored, so the output always takes the lowest dimension of
                // the inputs, as the real tool's default INPUT output type does.
                string join = tool.Arg(2).ToUpperInvariant();
                var fields = new List<FieldDescription>();
                var layers = new List<List<(NtsGeometry Shape, Dictionary<string, object> Values)>>();
                int dimension = 2;
                foreach (var input in inputs)
                {
                    using var definition = input.GetDefinition();
                    dimension = Math.Min(dimension, DimensionOf(definition.GetShapeType()));
                    string fidName = null;
                    if (join != "NO_FID")
                    {
                        fidName = GPTool.AddFields(fields, new[] { new FieldDescription("FID_" + input.GetName(), FieldType.Integer) })[0];
                    }
                    var attributeNames = new List<string>();
                    var attributes = GPTool.AttributeFields(input);
                    if (join != "ONLY_FID")
                    {
                        attributeNames = GPTool.AddFields(fields, attributes);
                    }
                    layers.Add(GPTool.ReadFeatures(input).Where(r => r.Shape != null).Select(r =>
                    {
                        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        if (fidName != null)
                        {
                            values[fidName] = r.ObjectId;
                        }
                        for (int i = 0; i < attributeNames.Count; i++)
                        {
                            values[attributeNames[i]] = r.Values[attributes[i].Name];
                        }
                        return (r.Shape, values);
                    }).ToList());
                }
                var current = layers[0];
                for (int l = 1; l < layers.Count; l++)
                {
                    var index = new STRtree<(NtsGeometry Shape, Dictionary<string, object> Values)>();
                    foreach (var item in layers[l])
                    {
                        index.Insert(item.Shape.EnvelopeInternal, item);
                    }
                    var next = new List<(NtsGeometry, Dictionary<string, object>)>();
                    foreach (var a in current)
                    {
                        var prepared = PreparedGeometryFactory.Prepare(a.Shape);
                        foreach (var b in index.Query(a.Shape.EnvelopeInternal))
                        {
                            if (!prepared.Intersects(b.Shape))
                            {
                                continue;
                            }
                            var piece = OfDimension(Overlay(a.Shape, b.Shape, SpatialFunction.Intersection), dimension);
                            if (piece != null)
                            {
                                next.Add((piece, a.Values.Concat(b.Values).ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase)));
                            }
                        }
                    }
                    current = next;
                }
                using var first = inputs[0].GetDefinition();
                using var output = tool.CreateOutput(tool.Arg(1), ShapeTypeOf(dimension), first.GetSpatialReference(), fields);
                GPTool.Insert(output, current.Select(c => (c.Shape, (IDictionary<string, object>)c.Values)));
            }
            finally
            {
                inputs.ForEach(i => i.Dispose());
            }
        }

        /// <summary>analysis.Union: in_features ("a;b;..."), out_feature_class[, join_attributes]. The planar overlay of the input polygons, each piece with the FID of the feature of each input covering it (-1 where none).</summary>
        public static void Union(GPTool tool)
        {
            var inputs = tool.ArgPaths(0).Select(tool.OpenFeatureClass).ToList();
            try
            {
                // Unlike ArcGIS Union, NO_FID here still writes the FID_ fields, the gaps argument
                // is never read, and features that are not polygons are skipped where the real
                // tool rejects inputs that are not polygons.
                string join = tool.Arg(2).ToUpperInvariant();
                var fields = new List<FieldDescription>();
                var fidNames = new List<string>();
                var attributeNames = new List<List<string>>();
                var attributeFields = new List<List<FieldDescription>>();
                var all = new List<(NtsGeometry Shape, int Input, FeatureRecord Record)>();
                for (int i = 0; i < inputs.Count; i++)
                {
                    fidNames.Add(GPTool.AddFields(fields, new[] { new FieldDescription("FID_" + inputs[i].GetName(), FieldType.Integer) })[0]);
                    attributeFields.Add(GPTool.AttributeFields(inputs[i]));
                    attributeNames.Add(join == "ONLY_FID" ? new List<string>() : GPTool.AddFields(fields, attributeFields[i]));
                    int input = i;
                    all.AddRange(GPTool.ReadFeatures(inputs[i]).Where(r => r.Shape != null && r.Shape.Dimension == Dimension.Surface).Select(r => (r.Shape, input, r)));
                }
                var rows = new List<(NtsGeometry, IDictionary<string, object>)>();
                foreach (var group in Faces(all.Select(a => a.Shape).ToList())
                    .Where(f => f.Covering.Count > 0)
                    .GroupBy(f => string.Join(",", Enumerable.Range(0, inputs.Count).Select(i => FirstOf(all, f.Covering, i)))))
                {
                    var covering = group.First().Covering;
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < inputs.Count; i++)
                    {
                        int hit = covering.Where(c => all[c].Input == i).DefaultIfEmpty(-1).First();
                        values[fidNames[i]] = hit >= 0 ? all[hit].Record.ObjectId : -1L;
                        for (int a = 0; a < attributeNames[i].Count; a++)
                        {
                            values[attributeNames[i][a]] = hit >= 0 ? all[hit].Record.Values[attributeFields[i][a].Name] : DBNull.Value;
                        }
                    }
                    rows.Add((UnionAll(group.Select(f => (NtsGeometry)f.Face)), values));
                }
                using var first = inputs[0].GetDefinition();
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, first.GetSpatialReference(), fields);
                GPTool.Insert(output, rows);
            }
            finally
            {
                inputs.ForEach(i => i.Dispose());
            }
        }

        /// <summary>analysis.Buffer: in_features, out_feature_class, distance[, line_side, line_end_type, dissolve_option ALL|NONE]. Round buffers; ALL dissolves them into one feature.</summary>
        public static void Buffer(GPTool tool)
        {
            using var input = tool.OpenFeatureClass(tool.Arg(0));
            // The line_side and line_end_type arguments (Arg 3 and Arg 4) are never read, so every
            // buffer is full and round, where ArcGIS Buffer can also make one-sided or flat-ended
            // buffers of lines.
            double distance = tool.ArgDouble(2, double.NaN);
            if (double.IsNaN(distance))
            {
                throw new InvalidOperationException("The buffer distance " + tool.Arg(2) + " is no number.");
            }
            // Any dissolve option but ALL, LIST included, gives one buffer per feature here;
            // ArcGIS Buffer with LIST dissolves the buffers by the fields given in dissolve_field.
            bool dissolve = tool.Arg(5).Equals("ALL", StringComparison.OrdinalIgnoreCase);
            using var definition = input.GetDefinition();
            var records = GPTool.ReadFeatures(input).Where(r => r.Shape != null).ToList();
            if (dissolve)
            {
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, definition.GetSpatialReference(), new List<FieldDescription>());
                var shape = UnionAll(records.Select(r => r.Shape.Buffer(distance)));
                GPTool.Insert(output, new[] { (shape, (IDictionary<string, object>)new Dictionary<string, object>()) });
            }
            else
            {
                var fields = GPTool.AttributeFields(input);
                string distanceField = GPTool.AddFields(fields, new[] { new FieldDescription("BUFF_DIST", FieldType.Double) })[0];
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, definition.GetSpatialReference(), fields);
                GPTool.Insert(output, records.Select(r =>
                {
                    var values = new Dictionary<string, object>(r.Values, StringComparer.OrdinalIgnoreCase) { [distanceField] = distance };
                    return (r.Shape.Buffer(distance), (IDictionary<string, object>)values);
                }));
            }
        }

        /// <summary>
        /// analysis.SpatialJoin: target_features, join_features, out_feature_class, join_operation, join_type, field_mapping, match_option.
        /// Each target gets Join_Count, TARGET_FID (JOIN_FID for one to many), its attributes and those of the matching join feature.
        /// </summary>
        public static void SpatialJoin(GPTool tool)
        {
            using var target = tool.OpenFeatureClass(tool.Arg(0));
            using var join = tool.OpenFeatureClass(tool.Arg(1));
            // The field_mapping argument (Arg 5) is never read, so every attribute of both inputs
            // is copied unchanged and a one-to-one match takes the first join feature by ObjectId,
            // where ArcGIS Spatial Join applies the mapping and its merge rules.
            bool oneToMany = tool.Arg(3).Equals("JOIN_ONE_TO_MANY", StringComparison.OrdinalIgnoreCase);
            bool keepAll = !tool.Arg(4).Equals("KEEP_COMMON", StringComparison.OrdinalIgnoreCase);
            // Any match option other than CLOSEST and LARGEST_OVERLAP is handled as INTERSECT, and
            // search_radius is ignored, whereas ArcGIS Spatial Join honours options such as
            // WITHIN, CONTAINS or WITHIN_A_DISTANCE.
            string match = tool.Arg(6).Length == 0 ? "INTERSECT" : tool.Arg(6).ToUpperInvariant();

            var fields = new List<FieldDescription>();
            string countName = GPTool.AddFields(fields, new[] { new FieldDescription("Join_Count", FieldType.Integer) })[0];
            string targetFidName = GPTool.AddFields(fields, new[] { new FieldDescription("TARGET_FID", FieldType.Integer) })[0];
            string joinFidName = oneToMany ? GPTool.AddFields(fields, new[] { new FieldDescription("JOIN_FID", FieldType.Integer) })[0] : null;
            var targetFields = GPTool.AttributeFields(target);
            var targetNames = GPTool.AddFields(fields, targetFields);
            var joinFields = GPTool.AttributeFields(join);
            var joinNames = GPTool.AddFields(fields, joinFields);

            var joinRecords = GPTool.ReadFeatures(join).Where(r => r.Shape != null).OrderBy(r => r.ObjectId).ToList();
            var index = new STRtree<FeatureRecord>();
            foreach (var record in joinRecords)
            {
                index.Insert(record.Shape.EnvelopeInternal, record);
            }
            var rows = new List<(NtsGeometry, IDictionary<string, object>)>();
            foreach (var t in GPTool.ReadFeatures(target).Where(r => r.Shape != null).OrderBy(r => r.ObjectId))
            {
                var prepared = PreparedGeometryFactory.Prepare(t.Shape);
                var matches = index.Query(t.Shape.EnvelopeInternal).Where(j => prepared.Intersects(j.Shape)).OrderBy(j => j.ObjectId).ToList();
                if (match == "CLOSEST" && joinRecords.Count > 0)
                {
                    matches = new List<FeatureRecord> { joinRecords.OrderBy(j => t.Shape.Distance(j.Shape)).ThenBy(j => j.ObjectId).First() };
                }
                else if (match == "LARGEST_OVERLAP")
                {
                    matches = matches.OrderByDescending(j => OverlapSize(t.Shape, j.Shape)).ThenBy(j => j.ObjectId).ToList();
                }
                if (matches.Count == 0 && !keepAll)
                {
                    continue;
                }
                var chosen = oneToMany ? matches.Cast<FeatureRecord>().DefaultIfEmpty(null).ToList() : new List<FeatureRecord> { matches.FirstOrDefault() };
                foreach (var j in chosen)
                {
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        [countName] = oneToMany ? (j == null ? 0 : 1) : (match == "LARGEST_OVERLAP" ? Math.Min(matches.Count, 1) : matches.Count),
                        [targetFidName] = t.ObjectId,
                    };
                    if (joinFidName != null)
                    {
                        values[joinFidName] = j?.ObjectId ?? -1L;
                    }
                    for (int i = 0; i < targetNames.Count; i++)
                    {
                        values[targetNames[i]] = t.Values[targetFields[i].Name];
                    }
                    for (int i = 0; i < joinNames.Count; i++)
                    {
                        values[joinNames[i]] = j != null ? j.Values[joinFields[i].Name] : DBNull.Value;
                    }
                    rows.Add((t.Shape, values));
                }
            }
            using var definition = target.GetDefinition();
            using var output = tool.CreateOutput(tool.Arg(2), definition.GetShapeType(), definition.GetSpatialReference(), fields);
            GPTool.Insert(output, rows);
        }

        /// <summary>analysis.Select: in_features, out_feature_class[, where_clause].</summary>
        public static void Select(GPTool tool) => CopyFeatures(tool, tool.Arg(2));

        /// <summary>conversion.ExportFeatures: in_features, out_features[, where_clause].</summary>
        public static void ExportFeatures(GPTool tool) => CopyFeatures(tool, tool.Arg(2));

        /// <summary>
        /// analysis.CountOverlappingFeatures: in_features ("a;b;..."), out_feature_class, min_overlap_count, out_overlap_table.
        /// The pieces covered by at least min_overlap_count features, with COUNT_ and COUNT_FC; the table links each piece (OVERLAP_OID) to the features covering it (ORIG_OID, ORIG_NAME).
        /// </summary>
        public static void CountOverlappingFeatures(GPTool tool)
        {
            var inputs = tool.ArgPaths(0).Select(tool.OpenFeatureClass).ToList();
            try
            {
                int minimum = Math.Max(1, tool.ArgInt(2, 1));
                var all = new List<(NtsGeometry Shape, int Input, long ObjectId)>();
                for (int i = 0; i < inputs.Count; i++)
                {
                    int input = i;
                    all.AddRange(GPTool.ReadFeatures(inputs[i]).Where(r => r.Shape != null && r.Shape.Dimension == Dimension.Surface).Select(r => (r.Shape, input, r.ObjectId)));
                }
                var pieces = Faces(all.Select(a => a.Shape).ToList())
                    .Where(f => f.Covering.Count >= minimum)
                    .GroupBy(f => string.Join(",", f.Covering))
                    .Select(g => (Shape: UnionAll(g.Select(f => (NtsGeometry)f.Face)), Covering: g.First().Covering))
                    .ToList();
                var fields = new List<FieldDescription> { new FieldDescription("COUNT_", FieldType.Integer), new FieldDescription("COUNT_FC", FieldType.Integer) };
                using var first = inputs[0].GetDefinition();
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, first.GetSpatialReference(), fields);
                var ids = GPTool.Insert(output, pieces.Select(p => (p.Shape, (IDictionary<string, object>)new Dictionary<string, object>
                {
                    ["COUNT_"] = p.Covering.Count,
                    ["COUNT_FC"] = p.Covering.Select(c => all[c].Input).Distinct().Count(),
                })));
                if (tool.Arg(3).Length > 0)
                {
                    var tableFields = new List<FieldDescription>
                    {
                        new FieldDescription("OVERLAP_OID", FieldType.Integer),
                        new FieldDescription("ORIG_OID", FieldType.Integer),
                        FieldDescription.CreateStringField("ORIG_NAME", 255),
                    };
                    using var table = tool.CreateOutput(tool.Arg(3), null, null, tableFields);
                    var links = new List<(NtsGeometry, IDictionary<string, object>)>();
                    for (int p = 0; p < pieces.Count; p++)
                    {
                        if (ids[p] == null)
                        {
                            continue;
                        }
                        foreach (var c in pieces[p].Covering)
                        {
                            links.Add((null, new Dictionary<string, object>
                            {
                                ["OVERLAP_OID"] = ids[p].Value,
                                ["ORIG_OID"] = all[c].ObjectId,
                                ["ORIG_NAME"] = inputs[all[c].Input].GetName(),
                            }));
                        }
                    }
                    GPTool.Insert(table, links);
                }
            }
            finally
            {
                inputs.ForEach(i => i.Dispose());
            }
        }

        /// <summary>
        /// analysis.RemoveOverlapMultiple: in_features ("a;b;..."), out_feature_class[, method THIESSEN|CENTER_LINE, output_type].
        /// Every input polygon keeps its attributes; each area covered by several polygons is split among them by Thiessen
        /// (Voronoi) cells around their parts that do not overlap. A polygon left without area is written without a shape.
        /// </summary>
        public static void RemoveOverlapMultiple(GPTool tool)
        {
            // The method and output_type arguments are never read, so CENTER_LINE also gives the
            // Thiessen split here, unlike ArcGIS Remove Overlap (Multiple), which then divides
            // overlaps along centre lines.
            var inputs = tool.ArgPaths(0).Select(tool.OpenFeatureClass).ToList();
            try
            {
                var fields = new List<FieldDescription>();
                foreach (var input in inputs)
                {
                    fields.AddRange(GPTool.AttributeFields(input).Where(f => !fields.Any(e => string.Equals(e.Name, f.Name, StringComparison.OrdinalIgnoreCase))));
                }
                var records = inputs.SelectMany(i => GPTool.ReadFeatures(i)).Where(r => r.Shape != null && r.Shape.Dimension == Dimension.Surface).ToList();
                var faces = Faces(records.Select(r => r.Shape).ToList()).Where(f => f.Covering.Count > 0).ToList();
                var pieces = records.Select(_ => new List<NtsGeometry>()).ToList();
                var exclusive = new Dictionary<int, NtsGeometry>();
                foreach (var group in faces.Where(f => f.Covering.Count == 1).GroupBy(f => f.Covering[0]))
                {
                    exclusive[group.Key] = UnionAll(group.Select(f => (NtsGeometry)f.Face));
                    pieces[group.Key].Add(exclusive[group.Key]);
                }
                foreach (var face in faces.Where(f => f.Covering.Count > 1))
                {
                    foreach (var (owner, part) in SplitByThiessen(face.Face, face.Covering, c => exclusive.TryGetValue(c, out var e) ? e : records[c].Shape))
                    {
                        pieces[owner].Add(part);
                    }
                }
                using var first = inputs[0].GetDefinition();
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, first.GetSpatialReference(), fields);
                GPTool.Insert(output, records.Select((r, i) => (pieces[i].Count == 0 ? null : UnionAll(pieces[i]), (IDictionary<string, object>)r.Values)), keepEmpty: true);
            }
            finally
            {
                inputs.ForEach(i => i.Dispose());
            }
        }

        /// <summary>management.MultipartToSinglepart: in_features, out_feature_class. One feature per part, with ORIG_FID.</summary>
        public static void MultipartToSinglepart(GPTool tool)
        {
            using var input = tool.OpenFeatureClass(tool.Arg(0));
            using var definition = input.GetDefinition();
            var fields = GPTool.AttributeFields(input);
            string origName = GPTool.AddFields(fields, new[] { new FieldDescription("ORIG_FID", FieldType.Integer) })[0];
            using var output = tool.CreateOutput(tool.Arg(1), definition.GetShapeType(), definition.GetSpatialReference(), fields);
            var rows = new List<(NtsGeometry, IDictionary<string, object>)>();
            foreach (var record in GPTool.ReadFeatures(input).Where(r => r.Shape != null))
            {
                foreach (var part in GPTool.Flatten(record.Shape).Where(p => !p.IsEmpty))
                {
                    rows.Add((part, new Dictionary<string, object>(record.Values, StringComparer.OrdinalIgnoreCase) { [origName] = record.ObjectId }));
                }
            }
            GPTool.Insert(output, rows);
        }

        /// <summary>
        /// management.MinimumBoundingGeometry: in_features, out_feature_class, geometry_type (CONVEX_HULL, ENVELOPE,
        /// RECTANGLE_BY_AREA, RECTANGLE_BY_WIDTH, CIRCLE), group_option (ALL: one shape around all features; NONE: one per feature).
        /// </summary>
        public static void MinimumBoundingGeometry(GPTool tool)
        {
            using var input = tool.OpenFeatureClass(tool.Arg(0));
            using var definition = input.GetDefinition();
            string type = tool.Arg(2).Length == 0 ? "RECTANGLE_BY_AREA" : tool.Arg(2).ToUpperInvariant();
            var records = GPTool.ReadFeatures(input).Where(r => r.Shape != null).ToList();
            Func<NtsGeometry, NtsGeometry> bound = type switch
            {
                "CONVEX_HULL" => g => g.ConvexHull(),
                "ENVELOPE" => g => g.Envelope,
                "RECTANGLE_BY_AREA" => g => MinimumRectangle(g, byArea: true),
                "RECTANGLE_BY_WIDTH" => g => MinimumRectangle(g, byArea: false),
                "CIRCLE" => g => new MinimumBoundingCircle(g).GetCircle(),
                _ => throw new InvalidOperationException("The geometry type " + type + " is not valid."),
            };
            // Group option LIST is treated as NONE, and group_field and mbg_fields_option are not
            // read, so no groups by field and no MBG_ measurement fields are made as ArcGIS
            // Minimum Bounding Geometry can.
            if (tool.Arg(3).Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, definition.GetSpatialReference(), new List<FieldDescription>());
                var all = Factory.BuildGeometry(records.Select(r => r.Shape).ToList());
                GPTool.Insert(output, records.Count == 0 ? new List<(NtsGeometry, IDictionary<string, object>)>()
                    : new List<(NtsGeometry, IDictionary<string, object>)> { (bound(all), new Dictionary<string, object>()) });
            }
            else
            {
                var fields = GPTool.AttributeFields(input);
                string origName = GPTool.AddFields(fields, new[] { new FieldDescription("ORIG_FID", FieldType.Integer) })[0];
                using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, definition.GetSpatialReference(), fields);
                GPTool.Insert(output, records.Select(r => (bound(r.Shape), (IDictionary<string, object>)new Dictionary<string, object>(r.Values, StringComparer.OrdinalIgnoreCase) { [origName] = r.ObjectId })));
            }
        }

        private static void CopyFeatures(GPTool tool, string whereClause)
        {
            using var input = tool.OpenFeatureClass(tool.Arg(0));
            using var definition = input.GetDefinition();
            using var output = tool.CreateOutput(tool.Arg(1), definition.GetShapeType(), definition.GetSpatialReference(), GPTool.AttributeFields(input));
            // Only the where clause is applied: the use_field_alias_as_name, field_mapping and
            // sort_field arguments of ArcGIS Export Features are not read, so fields keep their
            // names and rows their read order.
            var filter = string.IsNullOrWhiteSpace(whereClause) ? null : new QueryFilter { WhereClause = whereClause };
            GPTool.Insert(output, GPTool.ReadFeatures(input, filter).Select(r => (r.Shape, (IDictionary<string, object>)r.Values)), keepEmpty: true);
        }

        /// <summary>The faces of the planar overlay of the shapes' boundaries, each with the indexes of the shapes that cover it.</summary>
        internal static List<(Polygon Face, List<int> Covering)> Faces(List<NtsGeometry> shapes)
        {
            var result = new List<(Polygon, List<int>)>();
            if (shapes.Count == 0)
            {
                return result;
            }
            var noded = UnaryUnionOp.Union(shapes.Select(s => s.Boundary).ToList());
            var polygonizer = new Polygonizer();
            polygonizer.Add(noded);
            var index = new STRtree<int>();
            var prepared = new IPreparedGeometry[shapes.Count];
            for (int i = 0; i < shapes.Count; i++)
            {
                index.Insert(shapes[i].EnvelopeInternal, i);
                prepared[i] = PreparedGeometryFactory.Prepare(shapes[i]);
            }
            foreach (var face in polygonizer.GetPolygons().OfType<Polygon>())
            {
                var point = face.InteriorPoint;
                var covering = index.Query(point.EnvelopeInternal).Where(i => prepared[i].Contains(point)).OrderBy(i => i).ToList();
                result.Add((face, covering));
            }
            return result;
        }

        /// <summary>Splits an overlap among its owners: each part goes to the owner whose own (not overlapping) area is nearest.</summary>
        private static IEnumerable<(int Owner, NtsGeometry Part)> SplitByThiessen(Polygon face, List<int> owners, Func<int, NtsGeometry> ownArea)
        {
            double step = Math.Max(face.EnvelopeInternal.Width, face.EnvelopeInternal.Height) / 20;
            var siteOwner = new Dictionary<Coordinate, int>();
            var area = face.EnvelopeInternal.Copy();
            foreach (var owner in owners)
            {
                var boundary = ownArea(owner).Boundary;
                var sites = step > 0 ? Densifier.Densify(boundary, step).Coordinates : boundary.Coordinates;
                foreach (var site in sites)
                {
                    if (!siteOwner.ContainsKey(site))
                    {
                        siteOwner[site] = owner;
                        area.ExpandToInclude(site);
                    }
                }
            }
            if (siteOwner.Count < 2)
            {
                yield return (owners[0], face);
                yield break;
            }
            area.ExpandBy(Math.Max(area.Width, area.Height) + 1);
            var builder = new VoronoiDiagramBuilder { ClipEnvelope = area };
            builder.SetSites(siteOwner.Keys.ToList());
            var cells = builder.GetDiagram(Factory);
            var byOwner = new Dictionary<int, List<NtsGeometry>>();
            for (int i = 0; i < cells.NumGeometries; i++)
            {
                var cell = cells.GetGeometryN(i);
                if (cell.UserData is Coordinate site && siteOwner.TryGetValue(site, out int owner) && cell.Intersects(face))
                {
                    if (!byOwner.TryGetValue(owner, out var list))
                    {
                        byOwner[owner] = list = new List<NtsGeometry>();
                    }
                    list.Add(cell);
                }
            }
            foreach (var entry in byOwner)
            {
                var part = OfDimension(Overlay(UnionAll(entry.Value), face, SpatialFunction.Intersection), 2);
                if (part != null)
                {
                    yield return (entry.Key, part);
                }
            }
        }

        private static double OverlapSize(NtsGeometry a, NtsGeometry b)
        {
            var overlap = Overlay(a, b, SpatialFunction.Intersection);
            return overlap.Dimension == Dimension.Surface ? overlap.Area : overlap.Length;
        }

        /// <summary>The rectangle of least area (or least width) around the geometry, by turning it along each edge of its convex hull.</summary>
        private static NtsGeometry MinimumRectangle(NtsGeometry geometry, bool byArea)
        {
            var hull = geometry.ConvexHull();
            if (!(hull is Polygon polygon))
            {
                return hull.Envelope;
            }
            var ring = polygon.ExteriorRing.Coordinates;
            double best = double.MaxValue;
            Coordinate[] bestCorners = null;
            for (int i = 0; i + 1 < ring.Length; i++)
            {
                double dx = ring[i + 1].X - ring[i].X, dy = ring[i + 1].Y - ring[i].Y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                if (length == 0)
                {
                    continue;
                }
                double ux = dx / length, uy = dy / length;
                double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
                foreach (var c in ring)
                {
                    double u = c.X * ux + c.Y * uy, v = -c.X * uy + c.Y * ux;
                    minU = Math.Min(minU, u); maxU = Math.Max(maxU, u); minV = Math.Min(minV, v); maxV = Math.Max(maxV, v);
                }
                double measure = byArea ? (maxU - minU) * (maxV - minV) : Math.Min(maxU - minU, maxV - minV);
                if (measure < best)
                {
                    best = measure;
                    Coordinate Corner(double u, double v) => new Coordinate(u * ux - v * uy, u * uy + v * ux);
                    bestCorners = new[] { Corner(minU, minV), Corner(maxU, minV), Corner(maxU, maxV), Corner(minU, maxV), Corner(minU, minV) };
                }
            }
            return bestCorners == null ? hull.Envelope : Factory.CreatePolygon(bestCorners);
        }

        internal static NtsGeometry Overlay(NtsGeometry a, NtsGeometry b, SpatialFunction function) => OverlayNGRobust.Overlay(a, b, function);

        internal static NtsGeometry UnionAll(IEnumerable<NtsGeometry> shapes)
        {
            var list = shapes.Where(s => s != null && !s.IsEmpty).ToList();
            return list.Count == 0 ? Factory.CreateGeometryCollection() : OverlayNGRobust.Union(Factory.BuildGeometry(list));
        }

        private static NtsGeometry OfDimension(NtsGeometry geometry, int dimension)
        {
            var parts = GPTool.Flatten(geometry).Where(g => !g.IsEmpty && (int)g.Dimension == dimension).ToList();
            return parts.Count == 0 ? null : Factory.BuildGeometry(parts);
        }

        private static int DimensionOf(GeometryType type)
            => type == GeometryType.Polygon || type == GeometryType.Envelope ? 2 : type == GeometryType.Polyline ? 1 : 0;

        private static GeometryType ShapeTypeOf(int dimension)
            => dimension == 2 ? GeometryType.Polygon : dimension == 1 ? GeometryType.Polyline : GeometryType.Multipoint;

        private static long FirstOf(List<(NtsGeometry Shape, int Input, FeatureRecord Record)> all, List<int> covering, int input)
            => covering.Where(c => all[c].Input == input).Select(c => all[c].Record.ObjectId).DefaultIfEmpty(-1).First();
    }
}
