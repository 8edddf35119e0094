/*
 * Classifies a 2D item as a model, a result or a rain series file.
 */
namespace FogProModule.Visualization2D
{
    public enum Item2DType
    {
        Model,
        Result,
        RainseriesFile
    }
}
