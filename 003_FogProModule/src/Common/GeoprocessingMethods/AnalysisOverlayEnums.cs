/*
 * Option values for geoprocessing overlay calls; SpatialJoinAssigner passes OneToOne and a match
 * option chosen by the subclass.
 */
namespace FogProModule.Common.GeoprocessingMethods {
    internal enum BoundingGeometryType {
        CONVEX_HULL,
        ENVELOPE,
        RECTANGLE_BY_AREA,
        RECTANGLE_BY_WIDTH,
        CIRCLE
    }
    public enum JoinOperationType {
        OneToOne,
        OneToMany
    }
    public enum SpatialJoinMatchOptionType {
        LargestOverlap,
        Closest,
        Intersect
    }
}
