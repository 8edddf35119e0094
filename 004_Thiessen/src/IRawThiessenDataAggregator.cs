/*
 * Takes batches of raw polygon data with their sub-boundary, plus a tolerance, and can reset its
 * aggregation.
 */
using System.Collections.Generic;

namespace Thiessen
{
	public interface IRawThiessenDataAggregator
	{
		void SetTolerance(double tolerance);
		void ResetAggregation();
		void AppendRawData(IEnumerable<IThiessenResultPolygonRawData> polygonsRawData, IThiessenBoundary subBoundary);
	}
}
