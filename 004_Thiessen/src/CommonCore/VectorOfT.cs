/*
 * Vector that also carries two caller-set references of type T, Left and Right.
 */
namespace Thiessen.CommonCore
{
	public class Vector<T> : Vector where T : class
	{
		public Vector()
		{
		}

		public Vector(double x, double y) : base(x, y)
		{
		}

		public Vector(Vector vector) : base(vector)
		{
		}

		public T Left { get; set; }
		public T Right { get; set; }
	}
}
