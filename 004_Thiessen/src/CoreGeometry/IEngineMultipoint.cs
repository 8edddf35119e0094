/*
 * Engine geometry made of points, extended one point at a time.
 */
namespace Thiessen.CoreGeometry
{
    public interface IEngineMultipoint : IEngineGeometry
    {
        void AddPoint(IEnginePoint point);
    }
}
