namespace Thiessen.CoreGeometry
{
    /// <summary>
    /// Plain X/Y point with no coordinate system, used to pass vertices to a geometry factory.
    /// </summary>
    public class CoordinateSystemIgnorantEnginePoint
    {
        public CoordinateSystemIgnorantEnginePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }
}
