/*
 * Builds a schema description for a geodatabase template by reflecting over the classes in the
 * assemblies returned by EvdaniaSystem.AssembliesWithDatabaseAttributes. GetDatabaseTableInfo
 * takes the types that GetTypeList keeps, which are classes with a DBModelAttribute whose Hinweis
 * passes TableRestrictions.IsValidTable, and turns each one into a TableInfo. Each attributed
 * property becomes a FieldInfo. Its type comes from the property attribute's Hinweis text and its
 * nullability from the CLR type. The one property that matches the expected geometry name and type
 * sets the table's shape instead of becoming a field. A hand-built Zuordnungslinie table is
 * appended last, and TableInfo and FieldInfo translate the collected settings into ArcGIS Pro
 * field and geometry types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database;
using NetTopologySuite.Geometries;
using ArcGIS.Core.CIM;

namespace FogProModule.Gdb.TemplateGeneratation
{
    /// <summary>
    /// Holds no state besides the assembly list fixed in the constructor, so each call to
    /// GetDatabaseTableInfo or GetTypeList rescans every assembly by reflection and builds new
    /// objects.
    /// </summary>
    internal class AssemblyAnalyzer
    {
        /// <summary>
        /// Assigned only in the constructor; readonly still allows the reassignment there, and
        /// every later scan reads whatever list EvdaniaSystem returned.
        /// </summary>
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        public AssemblyAnalyzer()
        {
            Assembly businessFrameworkAssembly =
                typeof(BusinessEntity).Assembly;
            Assembly dataObjectsAssembly = typeof(SchachtDO).Assembly; //ExtranDataObjects assembly containing class BauwerkDO

            _assemblies.Add(businessFrameworkAssembly);
            _assemblies.Add(dataObjectsAssembly);

            // This replaces the list built above, so only the assemblies returned by
            // EvdaniaSystem.AssembliesWithDatabaseAttributes are scanned.
            _assemblies = EvdaniaSystem.AssembliesWithDatabaseAttributes();
        }

        /// <summary>
        /// Reflects the list from EvdaniaSystem, so it changes with the number of assemblies that
        /// method returns.
        /// </summary>
        public int AssemblyCount => _assemblies.Count;

        /// <summary>
        /// Simple assembly names (AssemblyName.Name, without version or culture), rebuilt as a new
        /// list on each access.
        /// </summary>
        public List<string> AssemblyNames =>
            _assemblies
                .Select(a => a.GetName().Name)
                .ToList();

        /// <summary>
        /// Returns one TableInfo per type kept by GetTypeList plus the Zuordnungslinie table.
        /// TableInfo has no equality override, so the set holds references and two classes with the
        /// same Hinweis give two entries; HashSet does not promise insertion order when enumerated.
        /// </summary>
        public HashSet<TableInfo> GetDatabaseTableInfo()
        {
            HashSet<TableInfo> tableInfo = new HashSet<TableInfo>();
            foreach (Type type in GetTypeList())
            {
                // Read again here for Hinweis and CreatePrimaryKey; inherit is false, so an
                // attribute declared only on a base class does not count for a derived class.
                DBModelAttribute dbModelAttribute = type.GetCustomAttributes(
                    typeof(DBModelAttribute), false).FirstOrDefault() as DBModelAttribute;

                if (dbModelAttribute != null)
                {
                    // Null when the class has no geometry property under its expected name, which
                    // makes EsriGeometryType report Unknown for this table.
                    OgcGeometryType? geometryType = GetGeometryType(type);
                    // The CLR type name becomes ClassName, while the attribute's Hinweis becomes
                    // TableName.
                    TableInfo typeTableInfo = new TableInfo(
                        type.Name,
                        dbModelAttribute.Hinweis,
                        dbModelAttribute.CreatePrimaryKey,
                        geometryType
                    );

                    // Adds every attributed property except the one that supplied the geometry
                    // type, so the shape is not stored a second time as an ordinary field.
                    AddFieldInfoToTableInfo(typeTableInfo, type);

                    tableInfo.Add(typeTableInfo);
                }
            }
            // Added after the loop and without the TableRestrictions check, so this table is
            // always in the result regardless of the filter or the scanned assemblies.
            tableInfo.Add(GetZuordnungslinieTableInfo());

            return tableInfo;
        }

        /// <summary>
        /// Gibt TableInfo für die im FoPro nicht vorhandene Datenbankklasse 'Zuordnungslinie' zurück
        /// </summary>
        private TableInfo GetZuordnungslinieTableInfo()
        {
            // No reflected class backs this table, so its schema is written out by hand;
            // MultiLineString maps to Polyline in TableInfo, and CreatePrimaryKey is true.
            TableInfo zuordnungslinieTableInfo = new TableInfo(
                "Zuordnungslinie",
                "Zuordnungslinie",
                true,
                OgcGeometryType.MultiLineString
                );
            // These use the three-argument FieldInfo constructor, so the string fields below keep
            // the StringLength initializer of 256 rather than the 255 or attribute length used for
            // reflected properties.
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("Id", esriFieldType.esriFieldTypeInteger, false));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("IdEndpunkt", esriFieldType.esriFieldTypeInteger, false));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("TypStartpunkt", esriFieldType.esriFieldTypeString, true));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("NameStartpunkt", esriFieldType.esriFieldTypeString, true));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("TypEndpunkt", esriFieldType.esriFieldTypeString, true));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("NameEndpunkt", esriFieldType.esriFieldTypeString, true));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("Abflussparameter", esriFieldType.esriFieldTypeString, true));
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("FlaechenTyp", esriFieldType.esriFieldTypeInteger, true));
            // SmallInteger is also the type GetFieldType picks for the bool, byte and short
            // Hinweis values.
            zuordnungslinieTableInfo.AddFieldInfo(new FieldInfo("Visible", esriFieldType.esriFieldTypeSmallInteger, false));
            return zuordnungslinieTableInfo;
        }

        /// <summary>
        /// Only classes (t.IsClass) carrying DBModelAttribute directly are considered. The
        /// restriction is checked against the attribute's Hinweis, which later becomes the table
        /// name, not against the class name.
        /// </summary>
        public List<Type> GetTypeList()
        {
            List<Type> types = new List<Type>();

            foreach (Assembly assembly in _assemblies)
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.IsClass))
                {
                    DBModelAttribute dbModelAttribute = type.GetCustomAttributes(
                        typeof(DBModelAttribute), false).FirstOrDefault() as DBModelAttribute;

                    if (dbModelAttribute != null)
                    {
                        // A false result drops the class entirely, and no table or field is
                        // produced for it.
                        bool notFiltered = FogProModule.Common.GIPS.TableRestrictions.IsValidTable(dbModelAttribute.Hinweis);

                        if (notFiltered)
                        {
                            types.Add(type);
                        }
                    }
                }
            }
            return types;
        }

        /// <summary>
        /// Fields are added in GetProperties order; FieldInfo compares by reference, so every
        /// instance is kept.
        /// </summary>
        private void AddFieldInfoToTableInfo(TableInfo tableInfo, Type type)
        {
            List<PropertyInfo> properties = GetDatabaseProperties(type).Where(p => !IsGeometryField(type, p)).ToList();

            // VariablenDO is the only exception: its string fields stay at 255 characters even
            // when the attribute gives a StringLaenge of 30 or more.
            bool limitStringLength = tableInfo.ClassName != "VariablenDO";
            foreach (PropertyInfo property in properties)
            {
                FieldInfo fieldInfo = new FieldInfo(property, limitStringLength);
                tableInfo.AddFieldInfo(fieldInfo);
            }
        }

        /// <summary>
        /// True only when both hold: the property type is Point, LineString or MultiPolygon, and
        /// its name matches GetValidGeometryFieldName. A MultiPolygon property named Geometry2 on
        /// any class other than BauwerkDO therefore stays an ordinary field.
        /// </summary>
        private bool IsGeometryField(Type t, PropertyInfo property)
        {
            return (GetGeometryType(property).HasValue) && (GetValidGeometryFieldName(t) == property.Name);
        }

        /// <summary>
        /// Applies the same test as IsGeometryField. Because the name is fixed per class, at most
        /// one property can match, so the table's shape and the field left out always refer to the
        /// same property.
        /// </summary>
        private OgcGeometryType? GetGeometryType(Type classType)
        {
            foreach (PropertyInfo property in GetDatabaseProperties(classType))
            {
                OgcGeometryType? geometryType = GetGeometryType(property);
                if (geometryType.HasValue && GetValidGeometryFieldName(classType) == property.Name)
                {
                    return geometryType;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares exact types, so MultiPoint, MultiLineString or Polygon properties return null
        /// and are handled as ordinary fields.
        /// </summary>
        private OgcGeometryType? GetGeometryType(PropertyInfo property)
        {
            if (property.PropertyType == typeof(Point))
            {
                return OgcGeometryType.Point;
            }

            if (property.PropertyType == typeof(LineString))
            {
                return OgcGeometryType.LineString;
            }

            if (property.PropertyType == typeof(MultiPolygon))
            {
                return OgcGeometryType.MultiPolygon;
            }
            return null;
        }

        /// <summary>
        /// BauwerkDO is the only class whose shape is read from Geometry2; on it, a property called
        /// Geometry is not treated as geometry and becomes a normal field.
        /// </summary>
        private string GetValidGeometryFieldName(Type classType)
        {
            if (classType == typeof(BauwerkDO))
            {
                return "Geometry2";
            }
            return "Geometry";
        }

        /// <summary>
        /// GetProperties() returns public properties, including those declared on base classes. The
        /// attribute check on each PropertyInfo uses inherit false.
        /// </summary>
        private List<PropertyInfo> GetDatabaseProperties(Type type)
        {
            return type
                .GetProperties()
                .Where(p =>
                    p.GetCustomAttributes(typeof(DBModelAttribute), false).Any())
                .ToList();
        }
    }

    internal class FieldInfo
    {
        public string FieldName { get; }
        public bool IsNullable { get; }
        public esriFieldType EsriFieldType { get; }
        /// <summary>
        /// Recomputed from EsriFieldType on every read.
        /// </summary>
        public ArcGIS.Core.Data.FieldType ArcGisFieldType => GetArcGISFieldType();
        /// <summary>
        /// This initial 256 survives only through the three-argument constructor, because the
        /// reflection constructor always overwrites it with 255 or the attribute length.
        /// </summary>
        public int StringLength { get; } = 256;

        /// <summary>
        /// The field name is the property name unchanged; type and length come from the property's
        /// DBModelAttribute, and nullability comes from its CLR type.
        /// </summary>
        public FieldInfo(PropertyInfo propertyInfo, bool limitStringLength)
        {
            FieldName = propertyInfo.Name;
            GetFieldType(
                propertyInfo,
                out esriFieldType fieldType,
                limitStringLength,
                out bool nullable,
                out int stringLength
            );
            EsriFieldType = fieldType;
            IsNullable = nullable;
            StringLength = stringLength;
        }

        /// <summary>
        /// Used for hand-built schemas such as Zuordnungslinie; StringLength keeps its initializer
        /// of 256.
        /// </summary>
        public FieldInfo(string fieldName, esriFieldType fieldType, bool isNullable)
        {
            FieldName = fieldName;
            EsriFieldType = fieldType;
            IsNullable = isNullable;
        }

        private void GetFieldType(
            PropertyInfo propertyInfo,
            out esriFieldType fieldType,
            bool limitStringLength,
            out bool nullable,
            out int stringLength
        )
        {
            // Nullability comes from the CLR property type, not the Hinweis text, so a Hinweis of
            // "int" on an int? property still yields a nullable Integer field.
            nullable = IsTypeNullable(propertyInfo.PropertyType);
            stringLength = 255;

            // First() throws InvalidOperationException when the property has no DBModelAttribute;
            // the callers in this class only pass properties already filtered by
            // GetDatabaseProperties.
            DBModelAttribute attribute =
                (DBModelAttribute)propertyInfo.GetCustomAttributes(typeof(DBModelAttribute), false).First();

            // The mapping keys on the exact Hinweis string, not on the property's type. For
            // example, "double?" gives Double, "DateTime" gives Date, and "TimeSpan" gives Double.
            switch (attribute.Hinweis)
            {
                case "double":
                case "double?":
                    fieldType = esriFieldType.esriFieldTypeDouble;
                    break;

                case "int":
                case "int?":
                    fieldType = esriFieldType.esriFieldTypeInteger;
                    break;

                case "long":
                case "long?":
                    fieldType = esriFieldType.esriFieldTypeBigInteger;
                    break;

                case "short":
                case "short?":
                    fieldType = esriFieldType.esriFieldTypeSmallInteger;
                    break;

                case "bool":
                case "bool?":
                    fieldType = esriFieldType.esriFieldTypeSmallInteger;
                    break;

                case "byte":
                case "byte?":
                    fieldType = esriFieldType.esriFieldTypeSmallInteger;
                    break;

                case "string":
                    fieldType = esriFieldType.esriFieldTypeString;
                    break;

                case "DateTime":
                    fieldType = esriFieldType.esriFieldTypeDate;
                    break;

                case "TimeSpan":
                    fieldType = esriFieldType.esriFieldTypeDouble;
                    break;

                // Binary and list types are stored as Blob, and so are geometry properties that
                // were not chosen as the table's shape.
                case "byte[]":
                case "Bitmap":
                case "char[]":
                case "List<string>":
                case "List<double>":
                case "List<int>":
                case "List<EvdaniaKeyValuePair<TimeSpan, double>>":
                case "NetTopologySuite.Geometries.MultiPolygon":
                case "LineString":
                case "NetTopologySuite.Geometries.Point":
                case "NetTopologySuite.Geometries.LineString":
                    fieldType = esriFieldType.esriFieldTypeBlob;
                    break;

                // Any other Hinweis text becomes Integer, so a type name not listed above turns
                // into an integer column without warning.
                default:
                    fieldType = esriFieldType.esriFieldTypeInteger;
                    break;
            }

            // Worked values: a string with StringLaenge 80 gives 80, and one with 20 gives 255. On
            // VariablenDO (limitStringLength false) every string stays at 255.
            if (limitStringLength && fieldType == esriFieldType.esriFieldTypeString && attribute.StringLaenge >= 30)
            {
                stringLength = attribute.StringLaenge;
            }
        }

        /// <summary>
        /// The default branch returns Integer for any esri value not listed, for example one passed
        /// through the three-argument constructor.
        /// </summary>
        private ArcGIS.Core.Data.FieldType GetArcGISFieldType()
        {
            switch (EsriFieldType)
            {
                case esriFieldType.esriFieldTypeSmallInteger:
                    return ArcGIS.Core.Data.FieldType.SmallInteger;
                case esriFieldType.esriFieldTypeBigInteger:
                    return ArcGIS.Core.Data.FieldType.BigInteger;
                case esriFieldType.esriFieldTypeInteger:
                    return ArcGIS.Core.Data.FieldType.Integer;
                case esriFieldType.esriFieldTypeDouble:
                    return ArcGIS.Core.Data.FieldType.Double;
                case esriFieldType.esriFieldTypeDate:
                    return ArcGIS.Core.Data.FieldType.Date;
                case esriFieldType.esriFieldTypeBlob:
                    return ArcGIS.Core.Data.FieldType.Blob;
                case esriFieldType.esriFieldTypeString:
                    return ArcGIS.Core.Data.FieldType.String;
                default:
                    return ArcGIS.Core.Data.FieldType.Integer;
            }
        }

        /// <summary>
        /// Examples: string gives true as a reference type, int? gives true, and int gives false.
        /// DateTime and TimeSpan give true even though they are value types.
        /// </summary>
        private bool IsTypeNullable(Type type)
        {
            // Use Nullable.GetUnderlyingType() to remove the Nullable<T> wrapper if type is already nullable.
            if (type == typeof(TimeSpan))
            {
                return true;
            }

            if (type == typeof(DateTime))
            {
                return true;
            }

            // An enum is replaced by its underlying integral type before the final value-type
            // test.
            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
            }

            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        }
    }

    /// <summary>
    /// Schema of one table: ClassName is the reflected class name, TableName is the attribute's
    /// Hinweis, and the optional OGC geometry type maps to an ArcGIS shape type through
    /// EsriGeometryType.
    /// </summary>
    internal class TableInfo
    {
        public string ClassName { get; }
        public string TableName { get; }
        public bool CreatePrimaryKey { get; }
        /// <summary>
        /// Returns a new set on each read, so changes to the returned set never reach the table;
        /// AddFieldInfo is the only way to add fields.
        /// </summary>
        public HashSet<FieldInfo> Fields => new HashSet<FieldInfo>(_fields);
        public OgcGeometryType? OgcGeometryType { get; }
        /// <summary>
        /// Derived on each read; a null or unsupported OGC type gives GeometryType.Unknown.
        /// </summary>
        public ArcGIS.Core.Geometry.GeometryType EsriGeometryType => GetEsriGeometryType();

        private readonly HashSet<FieldInfo> _fields = new HashSet<FieldInfo>();

        public TableInfo(string className, string tableName, bool createPrimaryKey, OgcGeometryType? geometryType)
        {
            ClassName = className;
            TableName = tableName;
            CreatePrimaryKey = createPrimaryKey;
            OgcGeometryType = geometryType;
        }

        public void AddFieldInfo(FieldInfo fieldInfo)
        {
            _fields.Add(fieldInfo);
        }

        /// <summary>
        /// Single and multi variants share one ArcGIS type: LineString and MultiLineString give
        /// Polyline, and Polygon and MultiPolygon give Polygon. MultiPoint and the remaining OGC
        /// types fall through to Unknown.
        /// </summary>
        private ArcGIS.Core.Geometry.GeometryType GetEsriGeometryType()
        {
            if (!OgcGeometryType.HasValue)
            {
                return ArcGIS.Core.Geometry.GeometryType.Unknown;
            }

            if (OgcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.LineString ||
                OgcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.MultiLineString)
            {
                return ArcGIS.Core.Geometry.GeometryType.Polyline;
            }

            if (OgcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.Point)
            {
                return ArcGIS.Core.Geometry.GeometryType.Point;
            }

            if (OgcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.Polygon ||
                OgcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.MultiPolygon)
            {
                return ArcGIS.Core.Geometry.GeometryType.Polygon;
            }

            return ArcGIS.Core.Geometry.GeometryType.Unknown;
        }
    }
}
