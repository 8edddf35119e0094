/*
 * Engine point paired with the id of its parent.
 */
using Thiessen.CoreGeometry;

namespace Thiessen
{
	public interface IThiessenPoint
	{
		IEnginePoint Point { get; }
		int ParentId { get; }
	}
}
