using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a dataset (table or feature class) of a geodatabase.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IDataset : IDisposable
    {
    }
}
