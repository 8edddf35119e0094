using ArcGIS.Core.Data;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a Field of a dataset.
    /// </summary>
    public interface IField
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        FieldType FieldType { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is editable.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        int Length { get; }
    }
}
