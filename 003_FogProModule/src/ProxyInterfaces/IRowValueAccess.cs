namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Simplifies the access to a object's value.
    /// </summary>
    public interface IRowValueAccess
    {
        /// <summary>
        /// Gets or sets the value of an object.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>The value.</returns>
        object this[string fieldName] { get; set; }

        /// <summary>
        /// Gets or sets the value of an object.
        /// </summary>
        /// <param name="fieldIndex">Index of the field.</param>
        /// <returns>The value.</returns>
        object this[int fieldIndex] { get; set; }
    }
}
