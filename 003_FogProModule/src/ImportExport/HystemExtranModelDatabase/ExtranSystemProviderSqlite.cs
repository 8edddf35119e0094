/*
 * Reads entity properties from an SQLite model database and converts raw column values to the
 * property's CLR type before handing them to the base provider. Booleans, date strings and integer
 * values for short properties are converted here. Every other value passes unchanged to
 * base.SetProperty.
 */
using FogProModule.Common.GeometryUtils;
using Evdania.Business.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace FogProModule.ImportExport.HystemExtranModelDatabase
{
    internal class ExtranSystemProviderSqlite : ExtranSystemProvider
    {
        public ExtranSystemProviderSqlite(ITableProvider tableProvider, INetTopologyGeometryConverter converter, List<EImportElementType> elementTypes)
            : base(tableProvider, converter, elementTypes)
        {
        }

        protected override bool IsFogPro => false;

        protected override string ObjectIdExtension => string.Empty;

        protected override void SetProperty(BusinessEntity entity, object value, PropertyInfo p)
        {
            // Operator precedence makes this test true for bool, or for bool? with a non-null
            // value. A null for bool? falls through to the base, while a null for plain bool
            // becomes false through Convert.ToBoolean.
            if (p.PropertyType == typeof(bool) || p.PropertyType == typeof(bool?) && value != null)
            {
                entity.SetPropertyValue(p.Name, Convert.ToBoolean(value));
                return;
            }

            if (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?))
            {
                if (value is string dateString)
                {
                    const string DATE_TIME_PATTERN = "yyyy-MM-dd HH:mm:ss";
                    // The pattern matches the one ExtranSystemToSqliteDatabase writes. A value
                    // that is not a string, such as a DateTime or null, skips this block and
                    // reaches the base unchanged.
                    if (DateTime.TryParseExact(dateString, DATE_TIME_PATTERN, null, DateTimeStyles.None, out var result))
                    {
                        entity.SetPropertyValue(p.Name, result);
                        return;
                    }

                    if (p.PropertyType == typeof(DateTime?))
                    {
                        entity.SetPropertyValue(p.Name, null);
                        return;
                    }

                    // A non-nullable DateTime receives the default value.
                    entity.SetPropertyValue(p.Name, new DateTime());
                    return;
                }
            }

            // int + long -> short
            if (p.PropertyType == typeof(short) || p.PropertyType == typeof(short?))
            {
                if (value is int || value is long)
                {
                    // Convert.ToInt16 throws OverflowException outside -32768..32767, so a long of
                    // 40000 fails here instead of being truncated.
                    value = Convert.ToInt16(value);
                }
            }

            base.SetProperty(entity, value, p);
        }
    }
}
