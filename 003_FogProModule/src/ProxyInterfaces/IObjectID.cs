using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for an object (row) identifiers.
    /// </summary>
    public interface IObjectID : IEquatable<IObjectID>
    {
        /// <summary>
        /// Gets the nullable value of the object (row) identifier.
        /// </summary>
        long? ObjectID { get; }
    }
}
