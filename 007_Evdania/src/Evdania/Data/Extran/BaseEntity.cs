using System;
using System.Linq;
using Evdania.Business.Framework;

namespace Evdania.Data.Extran
{
    /// <summary>Type lookups for the entity classes of the model.</summary>
    public static class BaseEntity
    {
        /// <summary>The entity class of that name (e.g. "SchachtDO"); null if there is none.</summary>
        public static Type GetType(string className)
        {
            return typeof(BusinessEntity).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == className && typeof(BusinessEntity).IsAssignableFrom(t));
        }
    }
}
