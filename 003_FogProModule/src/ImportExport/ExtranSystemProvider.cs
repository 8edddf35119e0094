/*
 * Builds an `ExtranSystem` object model from the tables exposed by an `ITableProvider`.
 * `GetExtranSystem` creates the system with reference setting and validation switched off. It then
 * loads one entity per row from every table named by a `DBModelAttribute` on a concrete entity
 * class, copies three extension tables onto the nodes and edges already loaded, and switches the
 * flags back on before validating once and pruning. Each row is turned into an entity by
 * reflection: table fields are matched to writable properties by upper-cased name, ArcGIS shapes
 * are converted to NetTopologySuite geometry, and list-like values are read from the shared
 * "Tabelleninhalte" table. An optional list of import categories restricts which entity types are
 * read. The shared table lives in a field that `CreateNewEntity` reads, so it must be opened
 * before entities are created.
 */
using FogProInterface;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Gdb.TemplateGeneratation;
using FogProModule.Project.Mapping;
using FogProModule.ProxyInterfaces;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArcGisCoreGeometry = ArcGIS.Core.Geometry.Geometry;
using ArcGisCorePolygon = ArcGIS.Core.Geometry.Polygon;
using ArcGisCorePolyline = ArcGIS.Core.Geometry.Polyline;
using ArcGisMapPoint = ArcGIS.Core.Geometry.MapPoint;

namespace FogProModule.ImportExport;

// ReSharper disable once InconsistentNaming
internal class ExtranSystemProvider : IDisposable
{
    /// <summary>
    /// Shared table holding the key/value rows of table-like entities.
    /// `FillFromDatabase(ExtranSystem, …)` sets and later clears it, and
    /// `InitializeTabelleninhalte` sets it. `CreateNewEntity` dereferences it without a null check.
    /// `Dispose` releases whatever it still holds.
    /// </summary>
    private ITable? _tabelleninhalte;
    private readonly ITableProvider _tableProvider;
    private readonly INetTopologyGeometryConverter _geometryConverter;
    /// <summary>
    /// Accepted by `GetTableProperties` even when the type is not a `BusinessEntity`.
    /// `CreateNewEntity` still discards any row whose type does not cast to `BusinessEntity`.
    /// </summary>
    private static readonly HashSet<Type> _specialTypes = [typeof(GipsLaengsschnittTeilDO)];
    /// <summary>
    /// Null means no filter, so `ImportIncludes` accepts every type. An empty set, which comes from
    /// an empty category list, rejects every table-driven type.
    /// </summary>
    private readonly HashSet<Type>? _elementTypes;

    /// <summary>
    /// Optional. When set, every entity that is actually added is registered under its source table
    /// name and row object ID.
    /// </summary>
    public OidBusinessEntityMapping? OidBusinessEntityMapping { get; set; }

    public ExtranSystemProvider(ITableProvider tableProvider, INetTopologyGeometryConverter converter, List<EImportElementType>? elementTypes = null)
    {
        _tableProvider = tableProvider;
        _geometryConverter = converter;
        // Category values are expanded to entity classes once here, so the per-table checks are
        // only set lookups.
        _elementTypes = GetTypes(elementTypes);
    }

    public void InitializeTabelleninhalte()
    {
        // Holds the opened table in the field until `Dispose`, or until a later `GetExtranSystem`
        // call overwrites the field and then clears it.
        _tabelleninhalte = _tableProvider.GetTable("Tabelleninhalte");
    }

    public ExtranSystem GetExtranSystem(IFogProProgressor progressor, string? modelDatabaseName = null)
    {
        // Loading starts with references and validation off, so entities can be added in table
        // order even when they point at entities from tables read later.
        ExtranSystem extranSystem = new ExtranSystem
        {
            SetReferences = false,
            DoValidation = false,
            FillingFromDatabase = true
        };

        // Everything from the fill through the return runs while the token from `FlaecheDO` is
        // held. The token is disposed when the block is left, including on an exception.
        using (FlaecheDO.GetInterruptHaltungsberechnungToken())
        {
            FillFromDatabase(extranSystem, progressor);
            // The extension tables must run after the main fill because they look up nodes and
            // edges by Id. Rows whose Id has no loaded match are ignored.
            AddSchachtLangzeitExtension(extranSystem);
            AddHaltungLangzeitExtension(extranSystem);
            AddHaltungVerlustExtension(extranSystem);
            // The flags are restored only after every table and extension is in the model, so
            // `ValidateAll` checks the complete system once.
            extranSystem.FillingFromDatabase = false;
            extranSystem.SetReferences = true;
            extranSystem.DoValidation = true;

            // A null or empty name leaves both the system's and its model database's existing
            // names unchanged.
            if (!string.IsNullOrEmpty(modelDatabaseName))
            {
                extranSystem.ModelDatabaseName = modelDatabaseName;
                extranSystem.ModelDatabase.DatabaseName = modelDatabaseName;
            }

            // Taken from a virtual property, so a subclass can mark the built system as not
            // FogPro.
            extranSystem.IsFogPro = IsFogPro;
            extranSystem.ValidateAll();
            // Pruning and outlet adaptation run after validation, on the already-validated model.
            DeleteUnnecessaryVariables(extranSystem);
            AdaptExtranSystem(extranSystem);
            return extranSystem;
        }
    }

    /// <summary>
    /// Overridable flag copied into `ExtranSystem.IsFogPro` by `GetExtranSystem`.
    /// </summary>
    protected virtual bool IsFogPro => true;

    private void DeleteUnnecessaryVariables(ExtranSystem extranSystem)
    {
        // Removes the variable named "Grobnetz" and every variable whose name contains "Gips",
        // using a case-sensitive match.
        extranSystem.DeleteVariable("Grobnetz");
        foreach (VariablenDO v in extranSystem.GetList<VariablenDO>().Where(v => v.Name.Contains("Gips")))
        {
            extranSystem.Delete(v);
        }
    }

    private void AdaptExtranSystem(ExtranSystem extranSystem)
    {
        // After this loop no `AuslassDO` in the system has a null `Zeitreihe`; missing ones are
        // replaced by an empty instance.
        foreach (AuslassDO a in extranSystem.GetEnum<AuslassDO>(a => a.Zeitreihe == null))
        {
            a.Zeitreihe = new();
        }
    }

    private void FillFromDatabase(ExtranSystem extranSystem, IFogProProgressor progressor)
    {
        List<(string tableName, Type type)> types = GetTableProperties();

        // Rows are counted first so the progressor knows the total. `FillFromTable` steps once per
        // row read, so tables of 10 and 5 rows give 15 steps.
        long totalRowCount = GetTotalRowCount(types);
        progressor.PrepareOwnTask(totalRowCount);

        using ITable tabelleninhalte = _tabelleninhalte = _tableProvider.GetTable("Tabelleninhalte");
        // The shared table is opened and stored in the field before any entity is created, because
        // `CreateNewEntity` reads the field for every row. The using statement disposes it when
        // the method ends.
        foreach ((string tableName, Type type) in types)
        {
            // Tables absent from the source, or types excluded by the category filter, are
            // skipped. `GetTotalRowCount` applies the same test so the counts line up.
            if (_tableProvider.ContainsTable(tableName) &&
                ImportIncludes(type))
            {
                using ITable table = _tableProvider.GetAdaptedTableForReading(tableName, type);
                FillFromTable(extranSystem, table, type, progressor);
            }
        }

        // Cleared after the using table has been disposed, so `Dispose` does not release it a
        // second time.
        _tabelleninhalte = null;
    }

    private bool ImportIncludes(Type type)
    {
        // With no filter every type passes; otherwise only types produced by the requested
        // categories pass.
        if (_elementTypes == null)
            return true;

        if (!_elementTypes.Contains(type))
            return false;

        return true;
    }

    /// <summary>
    /// Copies SCHACHTLANGZEIT rows onto the `KnotenDO` with the same Id, but only when that node
    /// implements `ISchachtLangzeitExt`. A missing node makes the `as` cast yield null, and the row
    /// is skipped.
    /// </summary>
    private void AddSchachtLangzeitExtension(ExtranSystem extranSystem)
    {
        using ITable table = _tableProvider.GetAdaptedTableForReading("SCHACHTLANGZEIT", typeof(SchachtLangzeitExt));
        using IRowCursor cursor = table.Search();

        while (cursor.MoveNext())
        {
            int id = Convert.ToInt32(cursor.Current["Id"]);
            ISchachtLangzeitExt? ext = extranSystem.GetById<KnotenDO>(id) as ISchachtLangzeitExt;
            if (ext != null)
            {
                ext.SchachtLangzeitExt_Bagatellgrenze = (double?)cursor.Current["Bagatellgrenze"];
                ext.SchachtLangzeitExt_Bezugsniveau = (double?)cursor.Current["Bezugsniveau"];
                // The class is stored as an integer and cast straight to the enum; an integer
                // outside the defined values is kept as is.
                ext.SchachtLangzeitExt_Bebauungsklasse = (EBebauungsklasse)Convert.ToInt32(cursor.Current["Bebauungsklasse"]);
                ext.SchachtLangzeitExt_HydrZustandsklasse = Convert.ToInt32(cursor.Current["HydrZustandsklasse"]);
                ext.SchachtLangzeitExt_Risikoklasse = Convert.ToString(cursor.Current["Risikoklasse"]);
                ext.SchachtLangzeitExt_ZulUeberflutungshaeufigkeit = (double?)cursor.Current["ZulUeberflutungshaeufigkeit"];
                ext.SchachtLangzeitExt_ZulUeberstauhaeufigkeit = (double?)cursor.Current["ZulUeberstauhaeufigkeit"];
                ext.SchachtLangzeitExt_ZulUeberstauvolumen = (double?)cursor.Current["ZulUeberstauvolumen"];
            }
        }
    }

    /// <summary>
    /// Same pattern for HALTUNGLANGZEIT: each row goes to the `KanteDO` with the same Id if that
    /// edge implements `IHaltungLangzeitExt`.
    /// </summary>
    private void AddHaltungLangzeitExtension(ExtranSystem extranSystem)
    {
        using ITable table = _tableProvider.GetAdaptedTableForReading("HALTUNGLANGZEIT", typeof(HaltungLangzeitExt));
        using IRowCursor cursor = table.Search();

        while (cursor.MoveNext())
        {
            int id = Convert.ToInt32(cursor.Current["Id"]);
            IHaltungLangzeitExt? ext = extranSystem.GetById<KanteDO>(id) as IHaltungLangzeitExt;
            if (ext != null)
            {
                ext.HaltungLangzeitExt_Bebauungsklasse = (EBebauungsklasse)Convert.ToInt32(cursor.Current["Bebauungsklasse"]);
                ext.HaltungLangzeitExt_HydrZustandsklasse = Convert.ToInt32(cursor.Current["HydrZustandsklasse"]);
                ext.HaltungLangzeitExt_RegenspendeHaeufigkeit = (double?)cursor.Current["RegenspendeHaeufigkeit"];
            }
        }
    }

    /// <summary>
    /// Same pattern for HALTUNGVERLUST onto edges implementing `IHaltungVerlustExt`. Every column
    /// here is converted with `Convert.To*` rather than cast to a nullable.
    /// </summary>
    private void AddHaltungVerlustExtension(ExtranSystem extranSystem)
    {
        using ITable table = _tableProvider.GetAdaptedTableForReading("HALTUNGVERLUST", typeof(HaltungVerlustExt));
        using IRowCursor cursor = table.Search();

        while (cursor.MoveNext())
        {
            int id = Convert.ToInt32(cursor.Current["Id"]);
            IHaltungVerlustExt? ext = extranSystem.GetById<KanteDO>(id) as IHaltungVerlustExt;
            if (ext != null)
            {
                ext.HaltungVerlustExt_EinzelrohrAnzahl = Convert.ToInt32(cursor.Current["EinzelrohrAnzahl"]);
                ext.HaltungVerlustExt_EinzelrohrLaenge = Convert.ToDouble(cursor.Current["EinzelrohrLaenge"]);
                ext.HaltungVerlustExt_FaktorVoll = Convert.ToDouble(cursor.Current["FaktorVoll"]);
                ext.HaltungVerlustExt_HausAnschlAnzahl = Convert.ToInt32(cursor.Current["HausAnschlAnzahl"]);
                ext.HaltungVerlustExt_HausAnschlDurchmesser = Convert.ToInt32(cursor.Current["HausAnschlDurchmesser"]);
                ext.HaltungVerlustExt_RauheitRohr = Convert.ToDouble(cursor.Current["RauheitRohr"]);
                ext.HaltungVerlustExt_Rauheit_Alt = Convert.ToDouble(cursor.Current["Rauheit_Alt"]);
                ext.HaltungVerlustExt_VerlBeiwEinzelrohr = Convert.ToDouble(cursor.Current["VerlBeiwEinzelrohr"]);
                ext.HaltungVerlustExt_RohrverbAnzahl = Convert.ToInt32(cursor.Current["RohrverbAnzahl"]);
                ext.HaltungVerlustExt_VerlBeiwertRohrverb = Convert.ToDouble(cursor.Current["VerlBeiwertRohrverb"]);
                ext.HaltungVerlustExt_VerlBeiwertHausAnschl = Convert.ToDouble(cursor.Current["VerlBeiwertHausAnschl"]);
                ext.HaltungVerlustExt_StrassenEinlDurchmesser = Convert.ToInt32(cursor.Current["StrassenEinlDurchmesser"]);
                ext.HaltungVerlustExt_StrassenEinlAnzahl = Convert.ToInt32(cursor.Current["StrassenEinlAnzahl"]);
                ext.HaltungVerlustExt_VerlBeiWertStrEinlauf = Convert.ToDouble(cursor.Current["VerlBeiWertStrEinlauf"]);
                ext.HaltungVerlustExt_VerlBeiwertRohr = Convert.ToDouble(cursor.Current["VerlBeiwertRohr"]);
                ext.HaltungVerlustExt_Regelschacht = Convert.ToBoolean(cursor.Current["Regelschacht"]);
                ext.HaltungVerlustExt_WinkelSchacht = Convert.ToDouble(cursor.Current["WinkelSchacht"]);
                ext.HaltungVerlustExt_VerlBeiwertSchacht = Convert.ToDouble(cursor.Current["VerlBeiwertSchacht"]);
                ext.HaltungVerlustExt_SummeRaubeiwert = Convert.ToDouble(cursor.Current["SummeRaubeiwert"]);
                ext.HaltungVerlustExt_VerlBeiwStroemZusammenfrng = Convert.ToDouble(cursor.Current["VerlBeiwStroemZusammenfrng"]);
                ext.HaltungVerlustExt_VerwendeVBWStroemungsZF = Convert.ToBoolean(cursor.Current["VerwendeVBWStroemungsZF"]);
            }
        }
    }

    /// <summary>
    /// Opens each qualifying table the same way the fill does and sums `GetCount`. Returns 0 when
    /// nothing qualifies.
    /// </summary>
    private long GetTotalRowCount(List<(string tableName, Type type)> tableNames)
    {
        long result = 0;

        foreach ((string tableName, Type type) in tableNames)
        {
            if (_tableProvider.ContainsTable(tableName) &&
                ImportIncludes(type))
            {
                using ITable table = _tableProvider.GetAdaptedTableForReading(tableName, type);
                result += table.GetCount();
            }
        }

        return result;
    }

    /// <summary>
    /// Scans the types returned by `AssemblyAnalyzer`. A type qualifies when it is a concrete class
    /// that is either a `BusinessEntity` or listed in `_specialTypes`, and it carries its own
    /// `DBModelAttribute` (inherited attributes are not looked up). The attribute's `Hinweis` is
    /// used as the table name. The list keeps the order of `GetTypeList`, and that order is the
    /// order in which tables are filled.
    /// </summary>
    public static List<(string tableName, Type type)> GetTableProperties()
    {
        AssemblyAnalyzer analyzer = new AssemblyAnalyzer();

        List<Type> typeList = analyzer.GetTypeList();
        List<(string tableName, Type type)> result = new List<(string tableName, Type type)>();

        foreach (Type type in typeList)
        {
            if (type.IsClass && !type.IsAbstract &&
                (typeof(BusinessEntity).IsAssignableFrom(type) || _specialTypes.Contains(type)))
            {
                if (type.GetCustomAttributes(typeof(DBModelAttribute), false).FirstOrDefault() is DBModelAttribute fogProAttribute)
                {
                    result.Add((fogProAttribute.Hinweis, type));
                }
            }
        }

        return result;
    }

    private void FillFromTable(ExtranSystem extranSystem, ITable table, Type type, IFogProProgressor progressor)
    {
        // The field-to-property mapping is built once per table and reused for every row.
        var columns = GetColumns(type, table);

        string tableName = table.GetName();

        using IRowCursor cursor = table.Search();
        while (cursor.MoveNext())
        {
            // The progressor steps for every row, including rows that end up rejected or not
            // added.
            progressor.Step();
            BusinessEntity? result = CreateNewEntity(type, extranSystem, cursor.Current, columns);

            if (result != null)
            {
                // Only entities that were actually added get an entry; rows that produced null
                // leave no mapping.
                OidBusinessEntityMapping?.Add(tableName, cursor.Current.GetObjectID(), result);
            }
        }
    }

    /// <summary>
    /// Needs a public parameterless constructor on the type. A type that is not a `BusinessEntity`
    /// yields null, and its row is dropped.
    /// </summary>
    private BusinessEntity? CreateNewEntity(Type type, ExtranSystem extranSystem, IRow row, List<(PropertyInfo, int)> columns)
    {
        BusinessEntity? result = Activator.CreateInstance(type) as BusinessEntity;
        if (result == null)
        {
            return null;
        }

        // The system is attached before any property is read, so it is already set while
        // `SetProperty` runs.
        result.EvdaniaSystem = extranSystem;

        ReadEntity(row, result, columns);

        // The constraint is checked only after all values are read. A rejected entity is neither
        // added to the system nor given table contents.
        if (result is IImportConstraint importConstraint && !importConstraint.ImportAllowed)
            return null;

        extranSystem.Add(result);
        // Contents are read after `Add`. This depends on `_tabelleninhalte` having been set
        // beforehand, either by the fill or by `InitializeTabelleninhalte`.
        FillFromDatabase(result, _tabelleninhalte!);

        return result;
    }

    private void ReadEntity(IRow row, BusinessEntity entity, List<(PropertyInfo, int)> columns)
    {
        // Id is read separately because `GetSchema` leaves the Id property out of the column
        // mapping.
        int id = Convert.ToInt32(row["Id"]);
        entity.Id = id;

        foreach ((PropertyInfo p, int index) in columns)
        {
            object value = row[index];
            SetProperty(entity, value, p);
        }

        // Only feature rows carry a shape; rows from plain tables keep their default geometry.
        if (row is IFeature f)
        {
            SetGeometryForBusinessEntity(f.GetShape(), entity);
        }
    }

    /// <summary>
    /// Overridable so a subclass can change how each column value is written into the entity.
    /// </summary>
    protected virtual void SetProperty(BusinessEntity entity, object value, PropertyInfo p)
    {
        BusinessEntityValueAccess.SetValue(entity, p, value);
    }

    /// <summary>
    /// Upper-cases each field name of the table definition and looks it up in the schema, so "Name"
    /// matches property "NAME". Fields without a property are ignored, and properties without a
    /// field keep their default. The index comes from `FindField` and is later used as
    /// `row[index]`.
    /// </summary>
    public static List<(PropertyInfo prop, int index)> GetColumns(Type type, ITable table)
    {
        List<(PropertyInfo prop, int index)> result = new();
        Dictionary<string, PropertyInfo> schema = GetSchema(type);

        using ITableDefinition definition = table.GetDefinition();
        foreach (string name in definition.GetFieldNames())
        {
            if (schema.TryGetValue(name.ToUpper(), out PropertyInfo? p))
            {
                int index = definition.FindField(name);
                result.Add((p, index));
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps writable properties that are not Id, are not NetTopologySuite geometries, and are not
    /// references (name ending in "Ref" with a type name ending in "DO"). Of those, it takes only
    /// properties with a `DBModelAttribute` or whose name appears on one of the three extension
    /// interfaces. Keys are upper-cased, so two properties differing only in case would make `Add`
    /// throw.
    /// </summary>
    public static Dictionary<string, PropertyInfo> GetSchema(Type type)
    {
        Dictionary<string, PropertyInfo> result = new();

        HashSet<string> specialProperties = new();
        // Property names from the three extension interfaces count as columns even without the
        // attribute.
        specialProperties.UnionWith(typeof(ISchachtLangzeitExt).GetProperties().Select(p => p.Name));
        specialProperties.UnionWith(typeof(IHaltungLangzeitExt).GetProperties().Select(p => p.Name));
        specialProperties.UnionWith(typeof(IHaltungVerlustExt).GetProperties().Select(p => p.Name));

        foreach (PropertyInfo p in type.GetProperties())
        {
            if (p.Name != "Id" &&
                !p.PropertyType.IsAssignableTo(typeof(Geometry)) &&
                p.CanWrite &&
                (!p.Name.EndsWith("Ref") || !p.PropertyType.Name.EndsWith("DO")) &&
                (p.GetCustomAttributes(typeof(DBModelAttribute), false).Any() ||
                  specialProperties.Contains(p.Name)))
            {
                result.Add(p.Name.ToUpper(), p);
            }
        }

        return result;
    }

    /// <summary>
    /// Geometry is set only for three pairings: point entity with map point, line entity with
    /// polyline, area entity with polygon. Any other pairing, or a null shape, leaves the entity's
    /// geometry untouched.
    /// </summary>
    private void SetGeometryForBusinessEntity(ArcGisCoreGeometry esriGeometry, BusinessEntity entity)
    {
        // SetGeometryForPunktlayerEntity
        if (entity is IPunctualGeometry punktEntity && esriGeometry is ArcGisMapPoint mapPoint)
        {
            punktEntity.Geometry = GetNetTopoPointFromEsriPoint(mapPoint);
        }
        // SetGeometryForLinienlayerEntity
        else if (entity is ILineGeometry linienEntity && esriGeometry is ArcGisCorePolyline polyline)
        {
            linienEntity.Geometry = GetNetTopoLineStringFromEsriPolyline(polyline);
        }
        // SetGeometryForFlaechenLayerEntity
        else if (entity is IMultiPolygonGeometry flaechenEntity && esriGeometry is ArcGisCorePolygon polygon)
        {
            flaechenEntity.Geometry = GetNetTopoMultiPolygonFromEsriPolygon(polygon);
        }
    }

    private NetTopologySuite.Geometries.Point GetNetTopoPointFromEsriPoint(ArcGIS.Core.Geometry.MapPoint mapPoint)
    {
        // The conversion itself is delegated to the injected converter; this and the next two
        // methods only forward to it.
        return _geometryConverter.GetNetTopoPointFromEsriPoint(mapPoint);
    }

    private NetTopologySuite.Geometries.LineString GetNetTopoLineStringFromEsriPolyline(ArcGIS.Core.Geometry.Polyline polyline)
    {
        return _geometryConverter.GetNetTopoLineStringFromEsriPolyline(polyline);
    }

    private NetTopologySuite.Geometries.MultiPolygon GetNetTopoMultiPolygonFromEsriPolygon(ArcGIS.Core.Geometry.Polygon polygon)
    {
        return _geometryConverter.GetNetTopoMultiPolygonFromEsriPolygon(polygon);
    }

    /// <summary>
    /// Dispatches on runtime type, and the order of checks matters. `ITabelle` is tested first, so
    /// such an entity never reaches the later branches. Entities matching none of the branches are
    /// left unchanged.
    /// </summary>
    public void FillFromDatabase(DatabaseEntity entity, ITable tabelleninhalte)
    {
        // ReadTabelle
        if (entity is ITabelle tabelleEntity)
        {
            // Comment-capable tables are read with the Kommentar column; all others are read as
            // plain key/value pairs.
            tabelleEntity.Tabelle = ReadFromDB(entity.Id, tabelleninhalte, tabelleEntity is ITabelleKommentar);

            if (entity is PumpeDO pumpe)
            {
                // Pumps additionally read their second table and link their pump-table entries.
                FillFromDatabase(pumpe, tabelleninhalte);
            }
            else if (entity is SonderprofilDO sonderprofil)
            {
                sonderprofil.UpdateAltesHE6ProfilAfterImport();
            }
        }
        else if (entity is GipsLaengsschnittDO longitudinalSection)
        {
            // The path comes from a separate table through `_tableProvider`, not from the shared
            // contents table.
            ReadLaengsschnittPfad(longitudinalSection);
        }
        else if (entity is ZeitmusterDO zeitmuster)
        {
            FillFromDatabase(zeitmuster, tabelleninhalte);
        }
        else if (entity is ZeitreiheDO zeitreihe)
        {
            // The stored byte array is decoded into a data series only when it is present.
            if (zeitreihe.Daten != null)
            {
                zeitreihe.Datenreihe = ZeitreiheDO.ConvertByteArrayToDataSeries(zeitreihe.Daten);
            }
        }
    }

    protected virtual string ObjectIdExtension => TemplateGenerator.EvdaniaExtension;

    private void ReadLaengsschnittPfad(GipsLaengsschnittDO laengsschnitt)
    {
        laengsschnitt.Pfad = GetLaengsschnittPfad(laengsschnitt.Id, _tableProvider);
    }

    /// <summary>
    /// Reads the parts with the given Id in descending Nummer order. The first row supplies only
    /// the starting node; its edge is ignored. The second row starts the path with `AddFirstLink`,
    /// and every later row is appended with `AddLink`. Example: rows numbered 3, 2, 1 take the
    /// start from row 3, the first link from row 2 and another link from row 1. With zero or one
    /// row, the path has no links.
    /// </summary>
    public static GipsLaengsschnittPfad GetLaengsschnittPfad(int id, ITableProvider tableProvider)
    {
        const string IdColumn = "Id";

        using ITable tabelle = tableProvider.GetTable("GipsLaengsschnittTeil");
        ArcGIS.Core.Data.QueryFilter queryFilter = new()
        {
            WhereClause = $"{IdColumn} = {id}",
            PostfixClause = $"ORDER BY Nummer DESC"
        };

        using IRowCursor rowCursor = tabelle.Search(queryFilter);

        GipsLaengsschnittPfad gipsLaengsschnittPfad = new();
        bool first = true;
        string currentKnoten = "";
        string currentkante = "";
        string startingKnotenName = "";

        while (rowCursor.MoveNext())
        {
            if (first)
            {
                startingKnotenName = Convert.ToString(rowCursor.Current["Knoten"])!;
            }
            else
            {
                currentKnoten = Convert.ToString(rowCursor.Current["Knoten"])!;
                currentkante = Convert.ToString(rowCursor.Current["Kante"])!;
            }

            if (!first)
            {
                // `AddFirstLink` is needed only for the first link, because it also takes the
                // starting node name.
                if (gipsLaengsschnittPfad.Empty)
                {
                    gipsLaengsschnittPfad.AddFirstLink(currentKnoten, currentkante, startingKnotenName);
                }
                else
                {
                    gipsLaengsschnittPfad.AddLink(true, currentKnoten, currentkante);
                }
            }

            first = false;
        }
        
        return gipsLaengsschnittPfad;
    }

    /// <summary>
    /// Returns the rows with the given Id ordered by Reihenfolge, with KeyWert as key and Wert as
    /// value. No matching rows give an empty collection, not null. With `withComment`, the entries
    /// are `EvdaniaTableEntry` objects carrying Kommentar.
    /// </summary>
    private FullyObservableCollection<EvdaniaKeyValuePair<double, double>> ReadFromDB(int tableId, ITable tabelleninhalte, bool withComment = false)
    {
        FullyObservableCollection<EvdaniaKeyValuePair<double, double>> values = new();

        ArcGIS.Core.Data.QueryFilter queryFilter = new()
        {
            WhereClause = $"Id = {tableId}",
            PostfixClause = "ORDER BY Reihenfolge"
        };

        using IRowCursor rowCursor = tabelleninhalte.Search(queryFilter);
        while (rowCursor.MoveNext())
        {
            double x = Convert.ToDouble(rowCursor.Current["KeyWert"]);
            double y = Convert.ToDouble(rowCursor.Current["Wert"]);

            if (withComment)
            {
                string comment = Convert.ToString(rowCursor.Current["Kommentar"])!;
                values.Add(new EvdaniaTableEntry<double, double>(x, y, comment));
            }
            else
            {
                values.Add(new EvdaniaKeyValuePair<double, double>(x, y));
            }
        }

        return values;
    }

    private void FillFromDatabase(PumpeDO pumpe, ITable tabelleninhalte)
    {
        // The second table is looked up by the pump's own `TabelleRunterId` rather than by its
        // entity Id.
        pumpe.TabelleRunter = ReadFromDB(pumpe.TabelleRunterId, tabelleninhalte);

        // Only `PumpeTabelleDO` entries already in the system are seen here, so entries from a
        // table read after the pumps are not linked by this loop.
        foreach (PumpeTabelleDO element in pumpe.EvdaniaSystem.GetList<PumpeTabelleDO>())
        {
            if (element.Pumpe == pumpe.Name)
            {
                element.Pumpe = element.Pumpe;
                if (element.PumpeRef != null)
                {
                    // Entries whose `PumpeRef` is null are matched by name but not added to any
                    // `DBTabelle`.
                    element.PumpeRef.DBTabelle.Add(element);
                }
            }
        }
    }

    private void FillFromDatabase(ZeitmusterDO zeitmuster, ITable tabelleninhalte)
    {
        FullyObservableCollection<EvdaniaKeyValuePair<double, double>>? tabelle = ReadFromDB(zeitmuster.Id, tabelleninhalte);
        if (tabelle == null)
        {
            return;
        }

        // The rows are handed to the time pattern, which builds its own table from them.
        zeitmuster.GetTable(tabelle);
    }

    private HashSet<Type>? GetTypes(List<EImportElementType>? elementTypes)
    {
        // A null category list means no filter at all. An empty list gives an empty set that
        // excludes every table-driven type.
        if (elementTypes == null)
        {
            return null;
        }

        HashSet<Type> result = new();
        foreach (EImportElementType elementType in elementTypes)
        {
            // Categories sharing a type collapse in the set, so duplicates are harmless.
            result.UnionWith(GetTypes(elementType));
        }

        return result;
    }

    /// <summary>
    /// Maps one import category to its entity classes. A category with no case yields an empty list
    /// and so adds no types.
    /// </summary>
    private List<Type> GetTypes(EImportElementType elementType)
    {
        List<Type> result = new();
        switch (elementType)
        {
            case EImportElementType.Elemente:
                result.Add(typeof(RohrDO));
                result.Add(typeof(SchachtDO));
                result.Add(typeof(WehrDO));
                result.Add(typeof(PumpeDO));
                result.Add(typeof(PumpeTabelleDO));
                result.Add(typeof(SpeicherschachtDO));
                result.Add(typeof(VersickerungselementDO));
                result.Add(typeof(AuslassDO));
                result.Add(typeof(DrosselDO));
                result.Add(typeof(AbzweigDO));
                result.Add(typeof(GrundSeitenauslassDO));
                result.Add(typeof(QReglerDO));
                result.Add(typeof(HReglerDO));
                result.Add(typeof(SchieberDO));
                result.Add(typeof(AbwasserbehandlungDO));
                break;

            case EImportElementType.Einzelflaechen:
                result.Add(typeof(FlaecheDO));
                break;

            case EImportElementType.Modellierungsflaechen:
                result.Add(typeof(GipsEinzugsflaecheDO));
                break;

            case EImportElementType.Bauwerke:
                result.Add(typeof(BauwerkDO));
                result.Add(typeof(BauwerkKanteDO));
                result.Add(typeof(BauwerkKnotenDO));
                result.Add(typeof(BauwerkVorgaengerNachfolgerDO));
                break;

            case EImportElementType.Strassenablaeufe:
                result.Add(typeof(StrassenablaufDO));
                break;

            case EImportElementType.Bruchkanten:
                result.Add(typeof(BruchkanteDO));
                break;

            case EImportElementType.Kontrollquerschnitte:
                result.Add(typeof(KontrollquerschnittDO));
                break;

            case EImportElementType.Detailgebiete:
                result.Add(typeof(DetailgebietDO));
                break;

            case EImportElementType.Modellgrenzen:
                result.Add(typeof(Modellgrenze2DDO));
                break;

            case EImportElementType.Randbedingungen:
                result.Add(typeof(RandbedingungDO));
                break;

            case EImportElementType.Abflusshindernisse2D:
                result.Add(typeof(Abflusshindernis2DDO));
                break;

            case EImportElementType.Gelaendeaenderungen:
                result.Add(typeof(GelaendeaenderungDO));
                break;

            case EImportElementType.Regenreihen:
                result.Add(typeof(RegenreiheDO));
                break;

            case EImportElementType.Regenschreiber:
                result.Add(typeof(RegenschreiberDO));
                break;

            case EImportElementType.Regenwasserbehandlungen:
                result.Add(typeof(RegenwasserbehandlungDO));
                break;

            case EImportElementType.Regenraster:
                result.Add(typeof(RegenrasterDO));
                break;

            case EImportElementType.Messdaten:
                result.Add(typeof(MessdatenDO));
                break;

            case EImportElementType.SonderprofileUndGerinne:
                result.Add(typeof(SonderprofilDO));
                result.Add(typeof(OffenesSonderprofilDO));
                break;

            case EImportElementType.Strassen:
                result.Add(typeof(StrasseDO));
                break;

            case EImportElementType.Siedlungstypen:
                result.Add(typeof(TeileinzugsgebietDO));
                break;

            case EImportElementType.Abflussparameter:
                result.Add(typeof(AbflussParameterDO));
                break;

            case EImportElementType.Bodenklassen:
                result.Add(typeof(BodenklasseDO));
                break;

            case EImportElementType.Verdunstungen:
                result.Add(typeof(VerdunstungDO));
                break;

            case EImportElementType.Zeitmuster:
                result.Add(typeof(ZeitmusterDO));
                break;

            case EImportElementType.Einzeleinleiter:
                result.Add(typeof(EinzeleinleiterDO));
                break;

            case EImportElementType.Aussengebiete:
                result.Add(typeof(AussengebietDO));
                break;

            case EImportElementType.Stoffgroessen:
                result.Add(typeof(StoffgroesseDO));
                result.Add(typeof(StoffgroesseParameterDO));
                result.Add(typeof(StoffSiedlungstypDO));
                result.Add(typeof(StoffEinzeleinleiterDO));
                break;

            case EImportElementType.Regeln:
                result.Add(typeof(RegelDO));
                break;

            case EImportElementType.Gruppen:
                result.Add(typeof(GruppeDO));
                result.Add(typeof(GruppenzuordnungDO));
                result.Add(typeof(MetagruppeDO));
                result.Add(typeof(MetagruppeVarianteDO));
                result.Add(typeof(MetagruppenzuordnungDO));
                break;

            case EImportElementType.Risikoklassen:
                result.Add(typeof(RisikoklasseDO));
                break;

            case EImportElementType.KostraDatensaetze:
                result.Add(typeof(KostraDO));
                break;

            case EImportElementType.Notizen:
                result.Add(typeof(NotizDO));
                break;

            case EImportElementType.Segmentklassen:
                result.Add(typeof(SegmentklasseDO));
                break;
            
            case EImportElementType.Bodenklassen2D:
                result.Add(typeof(Bodenklasse2DDO));
                break;

            case EImportElementType.Modellgenerator:
                result.Add(typeof(ModellgeneratorparametersatzDO));
                break;
            
            case EImportElementType.HystemParameter:
                result.Add(typeof(HystemParametersatzDO));
                result.Add(typeof(HysParParametersatzDO));
                result.Add(typeof(RegenschreiberZuordnungDO));
                break;
            
            case EImportElementType.ExtranParameter:
                result.Add(typeof(ExtranParametersatzDO));
                result.Add(typeof(Diagrammausgabe));
                result.Add(typeof(LaufendeAusgabe));
                break;
            
            case EImportElementType.Extran2DParameter:
                result.Add(typeof(Extran2DParametersatzDO));
                break;
            
        }

        return result;
    }

    public void Dispose()
    {
        // Releases the table only if it is still held. After `GetExtranSystem` finishes the field
        // is null, so this matters only after `InitializeTabelleninhalte`.
        _tabelleninhalte?.Dispose();
    }
}
