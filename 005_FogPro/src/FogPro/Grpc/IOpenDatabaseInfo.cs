using System.Collections.Generic;

namespace FogPro.Grpc
{
    /// <summary>
    /// One open result database and the result types it holds (e.g. "EXTRAN", "HYSTEM").
    /// </summary>
    public interface IOpenDatabaseInfo
    {
        string Datenbank { get; }
        IList<string> ResultTypes { get; }
    }
}
