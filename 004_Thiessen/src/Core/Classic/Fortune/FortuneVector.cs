using Thiessen.CommonCore;

namespace Thiessen.Core.Classic.Fortune
{
	/// <summary>
	/// Vertex of the diagram; equality and hashing are those of <see cref="Vector"/>, so it serves as
	/// a dictionary key.
	/// </summary>
	public class FortuneVector : Vector
	{
		public FortuneVector()
		{
		}

		public FortuneVector(double x, double y) : base(x, y)
		{
		}

		public FortuneVector(Vector vector) : base(vector)
		{
		}
	}
}
