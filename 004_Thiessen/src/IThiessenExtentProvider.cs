/*
 * Exposes an Extent through the read-only ThiessenExtent property.
 */
using Thiessen.Core.Classic.Diagrams;

namespace Thiessen
{
    public interface IThiessenExtentProvider
    {
        Extent ThiessenExtent { get; }
    }
}
