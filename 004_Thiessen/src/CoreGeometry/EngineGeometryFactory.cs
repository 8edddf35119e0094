namespace Thiessen.CoreGeometry
{
    /// <summary>
    /// Holds the geometry factory of the engine in use; it must be set before a construction runs.
    /// </summary>
    public static class EngineGeometryFactory
    {
        public static IEngineGeometryFactory Default { get; set; }
    }
}
