namespace Evdania.RasterAnalysis;

/// <summary>
/// A cell position: X is the column, Y the row.
/// </summary>
public readonly record struct GridPosition(int X, int Y);

/// <summary>
/// A cell position labelled with the id of the watershed it is the outlet of.
/// </summary>
public readonly record struct GridPositionWidthId(GridPosition Position, int Id);
