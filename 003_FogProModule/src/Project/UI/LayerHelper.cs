using System.Collections.ObjectModel;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.UI;

namespace FogProModule.Project.UI;

/// <summary>
/// Lists the map's feature layers for the dialogs' layer choices.
/// </summary>
internal static class LayerHelper
{
    /// <summary>
    /// The feature layers of the given shape type, group layers searched too, in map order.
    /// </summary>
    public static ObservableCollection<UiHelper<FeatureLayer>> GetLayerCollection(IEnumerable<Layer> layers,
        esriGeometryType geometryType)
    {
        var result = new ObservableCollection<UiHelper<FeatureLayer>>();
        foreach (var layer in layers)
        {
            if (layer is GroupLayer groupLayer)
            {
                foreach (var item in GetLayerCollection(groupLayer.Layers, geometryType))
                {
                    result.Add(item);
                }
            }
            else if (layer is FeatureLayer featureLayer && featureLayer.ShapeType == geometryType)
            {
                result.Add(new UiHelper<FeatureLayer>(featureLayer, featureLayer.Name));
            }
        }

        return result;
    }
}
