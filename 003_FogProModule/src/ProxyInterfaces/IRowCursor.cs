using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Cursor for iterating the rows of a table.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IRowCursor : IDisposable
    {
        /// <summary>
        /// Moves to the first or last row of the resultset: moves the cursor to the next row.
        /// </summary>
        /// <returns>
        ///   <see langword="true"/> if the cursor was moved to a next row; otherwise, <see langword="false" />.
        /// </returns>
        bool MoveNext();

        /// <summary>
        /// Gets the current row.
        /// </summary>
        IRow Current { get; }
    }
}
