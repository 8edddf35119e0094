using ArcGIS.Core.Geometry;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a Feature.
    /// </summary>
    public interface IFeature : IRow
    {
        /// <summary>
        /// Gets the shape of the feature.
        /// </summary>
        /// <returns>
        /// The shape of the feature.
        /// </returns>
        Geometry GetShape();

        /// <summary>
        /// Sets the shape of the feature.
        /// </summary>
        /// <param name="shape">The shape of the feature.</param>
        void SetShape(Geometry shape);
    }
}
