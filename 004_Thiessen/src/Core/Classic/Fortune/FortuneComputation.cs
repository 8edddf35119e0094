namespace Thiessen.Core.Classic.Fortune
{
	/// <summary>
	/// Numeric settings shared by the vector and ring computations.
	/// </summary>
	public static class FortuneComputation
	{
		/// <summary>
		/// Per-axis tolerance under which two coordinates count as equal.
		/// </summary>
		public const double PRECISION = 1e-10;
	}
}
