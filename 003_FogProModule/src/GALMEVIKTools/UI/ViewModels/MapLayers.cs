using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Finds the feature layers of a map that the GALMEVIK dialogs offer.
/// </summary>
internal static class MapLayers
{
    /// <summary>
    /// The feature layers of the map, group layers included, whose shapes are of the given type.
    /// Reads the feature classes, so it must run on the worker thread.
    /// </summary>
    public static List<FeatureLayer> GetFeatureLayers(Map map, GeometryType shapeType)
    {
        return map.GetLayersAsFlattenedList()
            .OfType<FeatureLayer>()
            .Where(l =>
            {
                using FeatureClass featureClass = l.GetFeatureClass();
                using FeatureClassDefinition definition = featureClass.GetDefinition();
                return definition.GetShapeType() == shapeType;
            })
            .ToList();
    }
}
