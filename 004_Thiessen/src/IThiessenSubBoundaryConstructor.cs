/*
 * Splits a boundary into sub-boundaries, using a settable line collection.
 */
using System.Collections.Generic;
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenSubBoundaryConstructor
	{
		IThiessenLineCollection ThiessenLines { get; set; }
		IList<IThiessenBoundary> SplitToSubBoundaries(IThiessenBoundary boundary);
	}
}
