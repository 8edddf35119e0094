/*
 * Assigns a value to a business entity property. It uses plain reflection when the value is null
 * or already has the property's exact type, and otherwise hands the value to the entity's
 * SetProperty.
 */
using Evdania.Business.Framework;
using System.IO;
using System.Reflection;

namespace FogProModule.ImportExport
{
    /// <summary>
    /// Sets property values of business entities, converting memory streams to byte arrays.
    /// </summary>
    internal static class BusinessEntityValueAccess
    {
        public static void SetValue(BusinessEntity entity, PropertyInfo property, object value)
        {
            if (value == null || property.PropertyType == value.GetType())
            {
                property.SetValue(entity, value);
            }
            else
            {
                if (value is MemoryStream memoryStream)
                    value = memoryStream.ToArray();

                entity.SetProperty(property, value);
            }
        }
    }
}
