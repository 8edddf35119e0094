using System;
using System.Linq;
using System.Reflection;
using Evdania.Business.Framework;
using NetTopologySuite.Geometries;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// Copies an entity: all writable public values (geometries as copies), references as names,
    /// so that they are resolved in the system the copy is added to. The copy keeps the Id.
    /// </summary>
    internal static class EntityCloner
    {
        public static BusinessEntity Clone(BusinessEntity source, EvdaniaSystem target)
        {
            BusinessEntity copy = (BusinessEntity)Activator.CreateInstance(source.GetType());
            copy.EvdaniaSystem = target;
            // Stored values come last, so a derived setter (Sohlhoehe writing 0 for an unknown
            // Sohlhoehe0) cannot leave a value where the original has none.
            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(p => p.IsDefined(typeof(DBModelAttribute), true)))
            {
                if (!property.CanWrite || !property.CanRead || property.GetIndexParameters().Length > 0
                    || property.Name == nameof(BusinessEntity.EvdaniaSystem)
                    || typeof(BusinessEntity).IsAssignableFrom(property.PropertyType)
                    || property.Name.Contains("Ext_"))
                {
                    continue;
                }
                object value = property.GetValue(source);
                if (value is Geometry geometry)
                {
                    value = geometry.Copy();
                }
                property.SetValue(copy, value);
            }
            foreach (object extension in source.Extensions)
            {
                object extensionCopy = Activator.CreateInstance(extension.GetType());
                foreach (PropertyInfo property in extension.GetType().GetProperties())
                {
                    if (property.CanWrite)
                    {
                        property.SetValue(extensionCopy, property.GetValue(extension));
                    }
                }
                copy.Extensions.Add(extensionCopy);
            }
            copy.Id = source.Id;
            return copy;
        }
    }
}
