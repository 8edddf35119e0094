namespace Thiessen.Core.Classic.Diagrams
{
	/// <summary>
	/// Axis-aligned bounding box.
	/// </summary>
	public class Extent
	{
		public double XMin { get; set; }
		public double XMax { get; set; }
		public double YMin { get; set; }
		public double YMax { get; set; }
	}
}
