/*
 * Fills depressions in a DEM by relaxation. A working raster starts at the DEM value on boundary
 * cells and at double.MaxValue everywhere else. Each interior cell is then lowered to the larger
 * of its own elevation and its cheapest neighbor plus a tiny step penalty, so filled flats end up
 * with a slight slope toward their outlet. Tiles are split into four checkerboard colors: tiles of
 * one color run in parallel, and the colors run one after another. The sweep direction alternates
 * each iteration, and the loop stops once a full pass changes no cell.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evdania.RasterAnalysis
{
	public class FillDepressionTool
	{
		private const double Epsilon = 1e-9;
		/// <summary>
		/// The diagonal penalty is scaled by sqrt(2) to match the longer diagonal step.
		/// </summary>
		private static readonly double EpsilonDiag = Epsilon * Math.Sqrt(2); 
		
		private const int TileSize = 256;

		public static IRasterValueProvider FillDepressions(
			IRasterValueProvider dem, 
			int? tileSize = null)
		{
			var rows = dem.Height;
			var cols = dem.Width;
			var w = new RasterMatrix(cols, rows);

			Parallel.For(0, rows, r =>
			{
				for (var x = 0; x < cols; x++)
				{
					var isBorder = IsOnBoundary(dem, x, r);
					// Boundary cells keep their DEM value, including null for no-data, and act as
					// fixed outlets. All other cells start at the maximum and can only decrease.
					w[x, r] = isBorder ? dem[x, r] : double.MaxValue;
				}
			});

			// Create Tile-Coloring (A, B, C, D)
			var tilesByColor = CreateFourColorTiles(rows, cols, tileSize ?? TileSize);

			bool changedGlobally;

			var iteration = 0;
			do
			{
				changedGlobally = false;
				// Alternating forward and backward sweeps lets a lowered value travel across a
				// whole tile in one pass in either direction.
				var forward = (iteration % 2 == 0);

				// Same-color tiles are never adjacent. A cell's 3x3 read therefore never reaches
				// cells that another concurrently running tile writes.
				for (var colorIdx = 0; colorIdx < 4; colorIdx++)
				{
					bool colorChanged = false;

					Parallel.ForEach(tilesByColor[colorIdx], tile =>
					{
						if (ProcessTile(dem, w, tile, forward))
						{
							colorChanged = true;
						}
					});

					if (colorChanged)
					{
						changedGlobally = true;
					}
				}

				iteration++;
			}
			while (changedGlobally);

			return w;
		}

		private static bool ProcessTile(IRasterValueProvider dem, RasterMatrix w, TileRect tile, bool forward)
		{
			bool changedInTile = false;

			var rows = dem.Height;
			var cols = dem.Width;
			
			// Clamping one cell inside the raster skips the fixed outer frame and keeps the
			// neighbor reads at c±1 and r±1 in range.
			var rMin = Math.Max(1, tile.MinR); 
			var rMax = Math.Min(rows - 2, tile.MaxR);
			var cMin = Math.Max(1, tile.MinC);
			var cMax = Math.Min(cols - 2, tile.MaxC); 

			if (forward)
			{
				for (var r = rMin; r <= rMax; r++)
				{
					for (var c = cMin; c <= cMax; c++)
					{
						var wCurrent = w[c, r];
						var demCurrent = dem[c, r];

						if (wCurrent is null || demCurrent is null) continue;
						// A cell already at its own elevation cannot go any lower.
						if (!(wCurrent > demCurrent)) continue;
						
						var minNeighborPotential = GetMinNeighborPotential(w, c, r);

						// Example: with dem 5 and cheapest neighbor 7, the result is 7 + 1e-9. It
						// is written only if it is below the current value.
						var newPotential = Math.Max(demCurrent.Value, minNeighborPotential);
						if (!(newPotential < wCurrent)) continue;
						
						w[c, r] = newPotential;
						changedInTile = true;
					}
				}
			}
			else // backward 
			{
				for (var r = rMax; r >= rMin; r--)
				{
					for (var c = cMax; c >= cMin; c--)
					{
						var wCurrent = w[c, r];
						var demCurrent = dem[c, r];

						if (wCurrent is null || demCurrent is null) continue;
						if (!(wCurrent > demCurrent)) continue;
						
						var minNeighborPotential = GetMinNeighborPotential(w, c, r);

						var newPotential = Math.Max(demCurrent.Value, minNeighborPotential);
						if (!(newPotential < wCurrent)) continue;
						
						w[c, r] = newPotential;
						changedInTile = true;
					}
				}
			}

			return changedInTile;
		}

		private static double GetMinNeighborPotential(RasterMatrix w, int c, int r)
		{
			var minVal = double.MaxValue;

			for (var dr = -1; dr <= 1; dr++)
			{
				for (var dc = -1; dc <= 1; dc++)
				{
					if (dr == 0 && dc == 0) continue;

					var penalty = dr == 0 || dc == 0 ? Epsilon : EpsilonDiag;

					var neighborW = w[c + dc, r + dr];
					if (neighborW is null) continue;

					var totalCost = neighborW.Value + penalty;
					
					if (totalCost < minVal)
					{
						minVal = totalCost;
					}
				}
			}
			
			return minVal;
		}

		private static List<TileRect>[] CreateFourColorTiles(int rows, int cols, int size)
		{
			var groups = new List<TileRect>[]
			{ new(), new(), new(), new() };
			var tileRow = 0;

			for (var r = 0; r < rows; r += size)
			{
				var tileCol = 0;
				for (var c = 0; c < cols; c += size)
				{
					// Example: the tile at tile-row 1, tile-col 0 gets color 2, and the tile at
					// (1, 1) gets color 3.
					var colorIdx = (tileRow % 2) * 2 + (tileCol % 2);

					groups[colorIdx].Add(new TileRect
					{
						MinR = r,
						MaxR = Math.Min(r + size - 1, rows - 1),
						MinC = c,
						MaxC = Math.Min(c + size - 1, cols - 1)
					});

					tileCol++;
				}
				
				tileRow++;
			}
			
			return groups;
		}
		
		private static bool IsOnBoundary(IRasterValueProvider dem, int c, int r)
		{
			var rows = dem.Height;
			var cols = dem.Width;

			// Edge cells, no-data cells, and cells next to no-data all count as boundary, so voids
			// act as outlets.
			if (r == 0 || r == rows - 1 || c == 0 || c == cols - 1)
			{
				return true;
			}

			var center = dem[c, r];

			if (!center.HasValue)
			{
				return true;
			}

			// Offsets of zero in either axis are skipped, so only the four diagonal neighbors are
			// examined.
			for (int dr = -1; dr <= 1; dr++)
			{
				int neighborR = r + dr;
				if (neighborR < 0 || neighborR >= rows || dr == 0) continue; 

				for (int dc = -1; dc <= 1; dc++)
				{
					int neighborC = c + dc;
					if (neighborC < 0 || neighborC >= cols || dc == 0) continue;

					var neighbor = dem[neighborC, neighborR];

					if (neighbor == null)
					{
						return true;
					}
				}
			}

			return false;
		}

		private struct TileRect
		{
			public int MinR;
			public int MaxR;
			public int MinC;
			public int MaxC;
		}
	}
}
