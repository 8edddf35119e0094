using System;

namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Values of a row that is not stored yet, for <see cref="IInsertCursor.Insert"/> and
    /// <see cref="ITable.CreateRow"/>.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IRowBuffer : IRowValueAccess, IDisposable
    {
    }
}
