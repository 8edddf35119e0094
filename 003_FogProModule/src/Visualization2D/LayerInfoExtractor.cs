using System;

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Basisklasse zur Bestimmung der Informationen der Featureklasse (Rastben , Wasserstandsben ) und der Anzeigeinformationen (Gruppenlayer und Layername).
    /// </summary>
    abstract class LayerInfoExtractor
    {
        /// <summary>
        /// Achtung! Reihenfolge der Properties ist wichtig für die korrekt Zuordnung der Tabelenspalten zu den Ergebnissen innerhalb Layer_AusgabeZeitschritt!
        /// </summary>
        public abstract Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDisplayName { get; }
        /// <summary>
        /// Returns the table column that holds the value of this result type.
        /// </summary>
        public abstract Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetColumnName { get; }
        /// <summary>
        /// Returns the column that holds the flow direction, or null if the result type has none.
        /// </summary>
        public abstract Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDirectionColumnName { get; }
    }

    /// <summary>
    /// Water level results read DisplayNameWaterLevel and ColumnNameWaterLevel and have no
    /// direction column.
    /// </summary>
    class WaterlevelLayerInfoExtractor : LayerInfoExtractor
    {
        public WaterlevelLayerInfoExtractor() : base()
        {
        }

        public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDisplayName
        {
            get
            {
                return (info) =>
                {
                    return info.DisplayNameWaterLevel;
                };
            }
        }

        public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetColumnName
        {
            get
            {
                return (info) =>
                {
                    return info.ColumnNameWaterLevel;
                };
            }
        }

        public override Func<LayerLoader2DResult.Layer_AusgabeZeitschritt, string> GetDirectionColumnName
        {
            get
            {
                return (info) =>
                {
                    // Water level has no direction, so no direction column is given.
                    return null;
                };
            }
        }
    }
}
