/*
 * Base class for polygon exporters whose entities carry a Segmentklasse name; it turns that name
 * into a numeric class ID through a dictionary supplied by the caller.
 */
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;

namespace FogProModule.ModelGeneration.PolygonExporters;

internal abstract class PolygonExporterWithSegmentClass<T> : PolygonExporter<T> where T : BusinessEntity, IGeometrieObjekt, ISegmentklasse
{
    /// <summary>
    /// Keys are Segmentklasse names and values are class IDs. The reference is stored as passed, so
    /// later changes by the caller are visible here.
    /// </summary>
    protected readonly Dictionary<string, int> _segmentClassMapping;

    protected PolygonExporterWithSegmentClass(ExtranSystem extranSystem,
                                              SpatialReference spatialReference,
                                              Dictionary<string, int> segmentClassMapping)
        : base(extranSystem, spatialReference)
    {
        _segmentClassMapping = segmentClassMapping;
    }

    /// <summary>
    /// A non-empty name must exist in the mapping, or the export stops with an exception naming the
    /// class and the entity.
    /// </summary>
    protected override int GetSegmentclass(T entity)
    {
        if (!string.IsNullOrEmpty(entity.Segmentklasse))
        {
            if (_segmentClassMapping.TryGetValue(entity.Segmentklasse, out var foundClassId))
            {
                return foundClassId;
            }

            throw new Exception($"Segmentklasse {entity.Segmentklasse} in {entity.GetDisplayName()} {entity.Name} existiert nicht");
        }

        // A null or empty Segmentklasse falls back to the base class's segment class.
        return base.GetSegmentclass(entity);
    }
}
