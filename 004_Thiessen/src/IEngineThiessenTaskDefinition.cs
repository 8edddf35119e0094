/*
 * Gathers the inputs of a Thiessen run: options, boundary, lines and excluded Oids, plus a
 * Validate step.
 */
using System.Collections.Generic;

namespace Thiessen
{
	internal interface IEngineThiessenTaskDefinition
	{
		IThiessenForLineConstructionOptions Options { get; set;}
		IThiessenBoundary Boundary { get; set;}
		IThiessenLineCollection ThiessenLineCollection { get; set;}
		HashSet<int> ExcludedOids { get; set;}
		void Validate();
	}
}
