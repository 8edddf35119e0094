/*
 * Edge between two FortuneVector points with a length, a co-orientation check, reversal, and
 * redeclared equality members.
 */
using Thiessen.Core.Classic.Fortune;

namespace Thiessen
{
	public interface IThiessenPolygonEdge
	{
		FortuneVector Start { get; set; }
		FortuneVector End { get; set; }
		double Length { get; }
		bool Equals(object obj);
		int GetHashCode();
		bool IsCoOriented(IThiessenPolygonEdge edge);
        void Reverse();
	}
}
