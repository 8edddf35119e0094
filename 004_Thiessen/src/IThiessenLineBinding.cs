/*
 * Pairs an integer Id with an engine geometry shape.
 */
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenLineBinding
	{
		int Id { get; }
		IEngineGeometry Shape { get; }
	}
}
