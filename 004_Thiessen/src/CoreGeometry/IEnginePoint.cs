/*
 * Engine point geometry that exposes its X and Y coordinates.
 */
namespace Thiessen.CoreGeometry
{
    public interface IEnginePoint : IEngineGeometry
    {
        double X { get; }
        double Y { get; }
    }
}
