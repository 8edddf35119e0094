/*
 * Adds one result timestep as a feature layer inside the given group layer, taking its name, value
 * column and direction column from the extractor. The shared class-breaks renderer is pointed at
 * the value column and, when there is a direction column, given a rotation expression. It is then
 * applied to the new layer, and the layer's time range is set to the timestep's start and end
 * where the layer accepts it.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;

namespace FogProModule.Visualization2D
{
    class LayerLoaderResultTimestep : LayerLoader
    {
        readonly GroupLayer _parentGroupLayer;
        readonly Uri _featureClassUri;
        /// <summary>
        /// Each LoadLayer call writes into this same instance, so a rotation expression set by an
        /// earlier call stays when a later call has no direction column.
        /// </summary>
        readonly CIMClassBreaksRenderer _renderer;
        readonly LayerInfoExtractor _layerInfoExtractor;

        public LayerLoaderResultTimestep(GroupLayer parentGroupLayer, Uri featureClassUri, CIMClassBreaksRenderer renderer, LayerInfoExtractor layerInfoExtractor)
        {
            _parentGroupLayer = parentGroupLayer;
            _featureClassUri = featureClassUri;
            _renderer = renderer;
            _layerInfoExtractor = layerInfoExtractor;
        }

        public void LoadLayer(LayerLoader2DResult.Layer_AusgabeZeitschritt info)
        {
            var fieldName = _layerInfoExtractor.GetColumnName(info);
            // Without a value column nothing is shown, so no layer is created.
            if (string.IsNullOrEmpty(fieldName)) { return; }

            var layerName = _layerInfoExtractor.GetDisplayName(info);
            var directionField = _layerInfoExtractor.GetDirectionColumnName(info);

            TimeParameters timeParameter = new TimeParameters()
            {
                TimeIntervalType = TimeIntervalType.DateAndTime,
                TimeOffset = null,
                StepInterval = null,
                StartTimeFieldName = null,
                EndTimeFieldName = null,
                TimeRange = new TimeRange(info.Zeitpunkt, info.ZeitpunktEnde)
            };

            var layer = LoadFeatureLayerForModelIntoGroupLayer(_featureClassUri, layerName, _parentGroupLayer);

            if (_renderer != null)
            {
                _renderer.Field = fieldName;
                _renderer.Heading = fieldName;

                // set rotation by direction
                if (!string.IsNullOrEmpty(directionField))
                {
                    if (_renderer.VisualVariables == null || _renderer.VisualVariables.Length == 0)
                    {
                        _renderer.VisualVariables = [new CIMRotationVisualVariable()];
                    }

                    // A first visual variable of another type throws here, after the layer has
                    // already been added to the group.
                    if (_renderer.VisualVariables[0] is not CIMRotationVisualVariable rendererRotationVisualVariable)
                    {
                        throw new InvalidOperationException("Expected first visual variable to be of type CIMRotationVisualVariable.");
                    }

                    rendererRotationVisualVariable.VisualVariableInfoZ ??= new CIMVisualVariableInfo();
                    
                    // [DirectionColumn]
                    rendererRotationVisualVariable.VisualVariableInfoZ.Expression = $"[{directionField}]";
                }

                layer.SetRenderer(_renderer);
                // Time is set only when a renderer exists and the layer accepts these parameters.
                if (layer.CanSetTime(timeParameter))
                {
                    layer.SetTime(timeParameter);
                }
            }
        }
    }
}
