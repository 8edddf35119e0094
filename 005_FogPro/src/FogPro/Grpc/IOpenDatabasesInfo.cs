/*
 * Read-only view of the open databases, the active database and its result type, plus a message.
 */
using System.Collections.Generic;

namespace FogPro.Grpc
{
    public interface IOpenDatabasesInfo
    {
        string Message { get; }
        string ActiveDatabase { get; }
        string ActiveResultType { get; }
        IList<IOpenDatabaseInfo> DatabaseInfos { get; }
    }
}
