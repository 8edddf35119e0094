namespace Evdania.RasterAnalysis;

/// <summary>
/// Represents a filled cell with position and water level information.
/// </summary>
/// <param name="Position">The grid position.</param>
/// <param name="TerrainHeight">The terrain height (DEM value).</param>
/// <param name="WaterLevel">The calculated water level.</param>
/// <param name="WaterDepth">The calculated water depth.</param>
public readonly record struct FilledCell(
    GridPosition Position,
    double TerrainHeight,
    double WaterLevel,
    double WaterDepth);
