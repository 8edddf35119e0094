using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace FogProModule.TopographischeAnalyse
{
    /// <summary>
    /// Die Eingaben einer topographischen Analyse: das DGM-Verzeichnis, welche Ergebnisse erzeugt
    /// werden und ihre Schwellenwerte.
    /// </summary>
    internal class TopoAnalysisParameter
    {
        /// <summary>
        /// Directory of the terrain model tiles (*.tif).
        /// </summary>
        public string RasterDirectoryPath { get; set; }

        public bool DoCreateSinks { get; set; }

        public bool DoCreateFlowPaths { get; set; }

        public bool DoCreateCatchments { get; set; }

        /// <summary>
        /// Raises the runoff obstacles (buildings) in the terrain, so that no flow crosses them.
        /// </summary>
        public bool DoConsiderBuildings { get; set; }

        /// <summary>
        /// Smallest sink area in square metres.
        /// </summary>
        public double MinSinkArea { get; set; }

        /// <summary>
        /// Smallest sink volume in cubic metres.
        /// </summary>
        public double MinSinkVolume { get; set; }

        /// <summary>
        /// Smallest sink depth in metres.
        /// </summary>
        public double MinSinkDepth { get; set; }

        public bool DoOutputAccumulationRaster { get; set; }

        /// <summary>
        /// Smallest upstream area of a flow path in square metres.
        /// </summary>
        public double MinimumFlowPathCatchment { get; set; }

        public SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// Polygon layer whose features are the areas a catchment is determined for.
        /// </summary>
        public FeatureLayer LayerCatchmentAnalysisArea { get; set; }
    }
}
