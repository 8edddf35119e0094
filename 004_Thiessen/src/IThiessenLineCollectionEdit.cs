/*
 * Lets a line collection have its segment collection replaced.
 */
using Thiessen.Construction.Components;

namespace Thiessen
{
	public interface IThiessenLineCollectionEdit
	{
		void SetSegments(IThiessenSegmentCollection segments);
	}
}
