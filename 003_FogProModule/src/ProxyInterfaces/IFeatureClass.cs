namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a feature class: a table whose rows are features and whose definition is an
    /// <see cref="IFeatureClassDefinition"/>.
    /// </summary>
    public interface IFeatureClass : ITable
    {
    }
}
