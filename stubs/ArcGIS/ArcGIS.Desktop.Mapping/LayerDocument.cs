// Stands in for ArcGIS.Desktop.Mapping.LayerDocument of the ArcGIS Pro SDK: reads a layer file (.lyrx, JSON) into the CIM objects of the ArcGIS.Core stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using ArcGIS.Core.CIM;

namespace ArcGIS.Desktop.Mapping
{
    public class LayerDocument
    {
        private readonly string _path;

        public LayerDocument(string layerFileUri)
        {
            _path = Uri.TryCreate(layerFileUri, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : layerFileUri;
            if (!File.Exists(_path))
            {
                throw new FileNotFoundException("The layer file " + _path + " does not exist.", _path);
            }
        }

        /// <summary>
        /// The document's content: each JSON object with a "type" naming a CIM class of the stand-in becomes that class,
        /// its members set by name (case is ignored); objects of other types and unknown members are left out.
        /// </summary>
        public CIMLayerDocument GetCIMLayerDocument()
        {
            using var json = JsonDocument.Parse(File.ReadAllText(_path));
            return Read(json.RootElement, typeof(CIMLayerDocument)) as CIMLayerDocument
                ?? throw new InvalidDataException("The file " + _path + " holds no layer document.");
        }

        private static object Read(JsonElement element, Type target)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var type = element.TryGetProperty("type", out var name) && name.ValueKind == JsonValueKind.String
                        ? typeof(CIMObject).Assembly.GetType("ArcGIS.Core.CIM." + name.GetString())
                        : target;
                    if (type == null || type.IsAbstract || !target.IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        return null;
                    }
                    var result = Activator.CreateInstance(type);
                    foreach (var property in element.EnumerateObject())
                    {
                        var member = type.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (member == null || !member.CanWrite || property.Name == "type")
                        {
                            continue;
                        }
                        var value = Read(property.Value, member.PropertyType);
                        if (value != null || !member.PropertyType.IsValueType)
                        {
                            member.SetValue(result, value);
                        }
                    }
                    return result;
                case JsonValueKind.Array:
                    var elementType = target.IsArray ? target.GetElementType() : target.IsGenericType ? target.GetGenericArguments()[0] : typeof(object);
                    var items = element.EnumerateArray().Select(e => Read(e, elementType)).Where(i => i != null).ToList();
                    if (target.IsArray)
                    {
                        var array = Array.CreateInstance(elementType, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            array.SetValue(items[i], i);
                        }
                        return array;
                    }
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    items.ForEach(i => list.Add(i));
                    return list;
                case JsonValueKind.String:
                    if (target.IsEnum)
                    {
                        return Enum.TryParse(target, element.GetString(), true, out var enumValue) ? enumValue : null;
                    }
                    return target == typeof(string) || target == typeof(object) ? element.GetString() : null;
                case JsonValueKind.Number:
                    var numberType = Nullable.GetUnderlyingType(target) ?? target;
                    if (numberType.IsEnum)
                    {
                        return Enum.ToObject(numberType, element.GetInt32());
                    }
                    return numberType.IsPrimitive ? Convert.ChangeType(element.GetDouble(), numberType, System.Globalization.CultureInfo.InvariantCulture) : null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return target == typeof(bool) || target == typeof(bool?) || target == typeof(object) ? element.GetBoolean() : null;
                default:
                    return null;
            }
        }
    }
}
