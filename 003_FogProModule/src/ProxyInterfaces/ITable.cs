using System;
using ArcGIS.Core.Data;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for a Table.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface ITable : IDataset
    {
        /// <summary>
        /// Searches this instance.
        ///
        /// Search for all rows within the table.
        /// </summary>
        /// <returns>The cursor to iterate over the results.</returns>
        IRowCursor Search();

        /// <summary>
        /// Searches the table using the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        /// The cursor to iterate over the results.
        /// </returns>
        IRowCursor Search(QueryFilter filter);

        /// <summary>
        /// A recycling cursor reuses one row object for each MoveNext, so a row must not be kept
        /// once the cursor moves on.
        /// </summary>
        IRowCursor Search(QueryFilter filter, bool useRecyclingCursor);

        /// <summary>
        /// Creates an insert cursor.
        /// </summary>
        /// <returns>
        /// An insert cursor.
        /// </returns>
        IInsertCursor CreateInsertCursor();

        /// <summary>
        /// Creates a row buffer.
        /// </summary>
        /// <returns>
        /// A row buffer.
        /// </returns>
        IRowBuffer CreateRowBuffer();

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <returns>
        /// The definition of the table.
        /// </returns>
        ITableDefinition GetDefinition();

        /// <summary>
        /// Deletes the specified rows.
        /// </summary>
        /// Calls <see cref="EditOperation.Delete(MapMember, long)"/>
        /// <param name="filter">The filter.</param>
        void Delete(QueryFilter filter);

        /// <summary>
        /// Name of the table in its data source.
        /// </summary>
        string GetName();

        /// <summary>
        /// Counts only the rows that match the filter.
        /// </summary>
        long GetCount(QueryFilter filter);

        long GetCount();

        /// <summary>
        /// Each Subscribe call should be paired with the Unsubscribe call that takes the same
        /// delegate instance.
        /// </summary>
        void SubscribeRowCreatedEvent(Action<IRowChangedEventArgs> action);

        void UnsubscribeRowCreatedEvent(Action<IRowChangedEventArgs> action);

        void SubscribeRowChangedEvent(Action<IRowChangedEventArgs> action);

        void UnsubscribeRowChangedEvent(Action<IRowChangedEventArgs> action);

        void SubscribeRowDeletedEvent(Action<IRowChangedEventArgs> action);

        void UnsubscribeRowDeletedEvent(Action<IRowChangedEventArgs> action);

        /// <summary>
        /// Creates a row directly from the buffer, separate from the insert cursor.
        /// </summary>
        IRow CreateRow(IRowBuffer rowBuffer);
    }
}
