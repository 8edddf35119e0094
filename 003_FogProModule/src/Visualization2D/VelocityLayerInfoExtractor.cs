/*
 * Velocity variant of the layer info extractor: each accessor maps an output time-step layer entry
 * to its velocity display name, its velocity column or its velocity direction column.
 */
using System;

namespace FogProModule.Visualization2D;

internal class VelocityLayerInfoExtractor : LayerInfoExtractor
{
    public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDisplayName => info => info.DisplayNameVelocity;

    public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetColumnName => info => info.ColumnNameVelocity;

    public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDirectionColumnName => info => info.ColumnNameVelocityDirection;
}
