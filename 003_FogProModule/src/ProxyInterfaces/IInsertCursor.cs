using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Cursor used for inserting rows.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IInsertCursor : IDisposable
    {
        /// <summary>
        /// Insert the row with the specified row buffer.
        ///
        /// Calls <see cref="EditOperation.Create(RowBuffer)"/>
        /// </summary>
        /// <param name="rowBuffer">The row buffer.</param>
        /// <returns>The Object ID of the inserted row.</returns>
        long Insert(IRowBuffer rowBuffer);
    }
}
