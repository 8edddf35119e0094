/*
 * Common contract for engine geometries: extent, emptiness, and untyped or typed cloning.
 */
using Thiessen.Core.Classic.Diagrams;

namespace Thiessen.CoreGeometry
{
    public interface IEngineGeometry
    {
        Extent ShapeExtent {get;}
		bool IsEmpty { get; }
        IEngineGeometry CreateClone();
        T CreateClone<T>() where T : IEngineGeometry;
    }
}
