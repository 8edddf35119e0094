/*
 * Three settable flags describing a line's shape and calculation scope.
 */
namespace Thiessen
{
	public interface ILineProperties
	{
		bool IsSingleLineSegment { get; set; }
		bool ContainsLinesOnly { get; set; }
		bool IsWithinCalculationScope { get; set; }
	}
}
