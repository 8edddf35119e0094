/*
 * Settable overlap and cross flags for two lines.
 */
namespace Thiessen
{
	public interface ILineRelationship
	{
		bool Overlap { get; set; }
		bool Cross { get; set; }
	}
}
