// Stands in for ArcGIS.Core.Data.Exceptions.GeodatabaseException of the ArcGIS Pro SDK: the error the data access throws.
using System;

namespace ArcGIS.Core.Data.Exceptions
{
    public class GeodatabaseException : Exception
    {
        public GeodatabaseException(string message) : base(message)
        {
        }

        public GeodatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
