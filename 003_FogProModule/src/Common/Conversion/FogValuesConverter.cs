/*
 * Turns loosely typed values into typed ones, returning a caller-supplied default instead of
 * throwing. ToType picks the converter that matches T. Each typed converter calls its nullable
 * counterpart, which yields null on null input or on any conversion exception, and that null then
 * becomes the default.
 */
using System;

namespace FogProModule.Common.Conversion
{
    public class FogValuesConverter
    {
        public static T ToType<T>(object value, T defaultValue)
        {
            try
            {
                object retV = defaultValue;

                // A value that already has type T is returned unchanged, so the branches below
                // only handle mismatches such as a long or a string passed for an int.
                if (value is T typedValue)
                {
                    return typedValue;
                }

                if (typeof(T) == typeof(short))
                {
                    retV = ToShort(value, (short)retV);
                }
                else if (typeof(T) == typeof(int))
                {
                    retV = ToInteger(value, (int)retV);

                }
                else if (typeof(T) == typeof(double))
                {
                    retV = ToDouble(value, (double)retV);
                }
                else if (typeof(T) == typeof(bool))
                {
                    retV = ToBoolean(value, (bool)retV);
                }
                else if (typeof(T).IsEnum)
                {
                    // Any T not matched above, such as string or long, leaves retV holding the
                    // default, which the cast below returns.
                    retV = ToEnum(value, defaultValue);
                }

                return (T)retV;
            }
            catch
            {
            }
            return defaultValue;
        }
        public static short ToShort(object value, short defaultValue)
        {
            return ToNullableShort(value) ?? defaultValue;
        }

        public static int ToInteger(object value, int defaultValue)
        {
            return ToNullableInteger(value) ?? defaultValue;
        }

        public static double ToDouble(object value, double defaultValue)
        {
            return ToNullableDouble(value) ?? defaultValue;
        }

        public static bool ToBoolean(object value, bool defaultValue)
        {
            return ToNullableBoolean(value) ?? defaultValue;
        }

        public static T ToEnum<T>(object value, T defaultValue)
        {
            if (value != null)
            {
                Type type = typeof(T);
                if (type.IsEnum)
                {
                    try
                    {
                        Type enumUnderlying = Enum.GetUnderlyingType(type);
                        // Only numeric forms are accepted. A string such as "2" converts to the
                        // underlying type, while an enum name such as "Red" makes ChangeType
                        // throw, so the default is returned. A number with no defined member also
                        // yields the default.
                        object underlyingValue = Convert.ChangeType(value, enumUnderlying);
                        if (Enum.IsDefined(type, underlyingValue))
                        {
                            return (T)underlyingValue;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return defaultValue;
        }

        public static short? ToNullableShort(object value)
        {
            try
            {
                if (value != null)
                {
                    // Values outside the Int16 range, such as 70000, throw an OverflowException
                    // that the catch turns into null.
                    return Convert.ToInt16(value);
                }
            }
            catch
            {
            }
            return default;
        }

        public static int? ToNullableInteger(object value)
        {
            try
            {
                if (value != null)
                {
                    // Strings are parsed with int.TryParse, so "12.5" or "abc" give null. Other
                    // values go through Convert.ToInt32, which rounds a double to the nearest
                    // integer, turning 7.6 into 8.
                    if (value is string valueStr)
                    {
                       if(int.TryParse(valueStr, out int intValue))
                        {
                            return intValue;
                        }
                    }
                    else
                    {
                       return Convert.ToInt32(value);
                    }

                    
                }
            }
            catch
            {
            }
            return default;
        }

        public static double? ToNullableDouble(object value)
        {
            try
            {
                if (value != null)
                {
                    return Convert.ToDouble(value);
                }
            }
            catch
            {
            }
            return default;
        }

        public static bool? ToNullableBoolean(object value)
        {
            try
            {
                if (value is not null)
                {
                    // Convert.ToBoolean accepts "true" and "false" strings and numbers, where zero
                    // is false and any other number is true. A string such as "1" throws and
                    // yields null.
                    return Convert.ToBoolean(value);
                }
            }
            catch
            {
            }
            return default;
        }
    }
}
