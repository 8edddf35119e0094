using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database.Connector.Helper;
using Evdania.IO.Files;
using Microsoft.Data.Sqlite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Evdania.Extran.Database.Connector
{
    /// <summary>
    /// Writes an ExtranSystem to a model database (a SQLite file) and reads it back. Every class
    /// with a DBModelAttribute gets the table the attribute names: the column Id, one column per
    /// property with a DBModelAttribute and, for objects with a geometry, the column Geometry
    /// (WKB). Value tables go to Tabelleninhalte, longitudinal section paths to
    /// GipsLaengsschnittTeil, the coordinate system and project name to ModellInfo.
    /// </summary>
    public static class ModelDatabaseFile
    {
        private const string TabelleninhalteTable = "Tabelleninhalte";
        private const string LaengsschnittTeilTable = "GipsLaengsschnittTeil";
        private const string InfoTable = "ModellInfo";

        /// <summary>The classes stored in the model database, with their tables.</summary>
        public static List<(Type type, string table)> GetTables()
        {
            return typeof(BusinessEntity).Assembly.GetTypes()
                .Where(t => typeof(BusinessEntity).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (type: t, table: BusinessEntity.GetTableName(t)))
                .Where(x => !string.IsNullOrEmpty(x.table))
                .OrderBy(x => x.table, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The stored properties of a class: writable, with DBModelAttribute, no geometry; references
        /// are stored by the name property beside them, not as objects.
        /// </summary>
        public static List<PropertyInfo> GetColumns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.Name != nameof(DatabaseEntity.Id)
                    && !typeof(Geometry).IsAssignableFrom(p.PropertyType)
                    && !typeof(BusinessEntity).IsAssignableFrom(p.PropertyType)
                    && p.GetCustomAttributes(typeof(DBModelAttribute), true).Any())
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>Writes the system to the file; an existing file is replaced.</summary>
        public static void Write(ExtranSystem system, string path)
        {
            FileHelper.DeleteIfExists(path);
            FileHelper.EnsureDirectoryOf(path);
            using (SqliteConnection connection = SqliteHelper.Open(path))
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                SqliteHelper.Execute(connection, transaction, $"CREATE TABLE {TabelleninhalteTable} (Id INTEGER, Reihenfolge INTEGER, KeyWert REAL, Wert REAL, Kommentar TEXT)");
                SqliteHelper.Execute(connection, transaction, $"CREATE TABLE {LaengsschnittTeilTable} (Id INTEGER, Nummer INTEGER, Knoten TEXT, Kante TEXT)");
                SqliteHelper.Execute(connection, transaction, $"CREATE TABLE {InfoTable} (Schluessel TEXT PRIMARY KEY, Wert TEXT)");
                WriteInfo(connection, transaction, "EPSG", system.Koordinatenbezugssystem?.EpsgCode.ToString(CultureInfo.InvariantCulture));
                WriteInfo(connection, transaction, "Projektbezeichnung", system.Projektbezeichnung);
                WriteInfo(connection, transaction, "Version", EvdaniaSystem.InfoModellDBVersion.ToString(CultureInfo.InvariantCulture));

                WKBWriter wkbWriter = new WKBWriter();
                foreach ((Type type, string table) in GetTables())
                {
                    List<PropertyInfo> columns = GetColumns(type);
                    bool hasGeometry = HasGeometry(type);
                    List<string> names = new List<string> { "Id" };
                    names.AddRange(columns.Select(c => c.Name));
                    if (hasGeometry)
                    {
                        names.Add("Geometry");
                    }
                    IEnumerable<string> definitions = new[] { "Id INTEGER PRIMARY KEY" }.Concat(names.Skip(1).Select(SqliteHelper.Quote));
                    SqliteHelper.Execute(connection, transaction, $"CREATE TABLE {SqliteHelper.Quote(table)} ({string.Join(", ", definitions)})");

                    using (SqliteCommand insert = connection.CreateCommand())
                    {
                        insert.Transaction = transaction;
                        insert.CommandText = $"INSERT INTO {SqliteHelper.Quote(table)} ({string.Join(", ", names.Select(SqliteHelper.Quote))}) VALUES ({string.Join(", ", names.Select((n, i) => "$p" + i))})";
                        foreach (BusinessEntity entity in system.GetList<BusinessEntity>(e => e.GetType() == type))
                        {
                            insert.Parameters.Clear();
                            insert.Parameters.AddWithValue("$p0", entity.Id);
                            for (int i = 0; i < columns.Count; i++)
                            {
                                insert.Parameters.AddWithValue("$p" + (i + 1), ToDb(columns[i].GetValue(entity)));
                            }
                            if (hasGeometry)
                            {
                                Geometry geometry = entity.GetGeometry();
                                insert.Parameters.AddWithValue("$p" + (columns.Count + 1), geometry == null ? DBNull.Value : (object)wkbWriter.Write(geometry));
                            }
                            insert.ExecuteNonQuery();
                            WriteSpecial(connection, transaction, entity);
                        }
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>Reads a model database written by Write into a new system.</summary>
        public static ExtranSystem Read(string path)
        {
            ExtranSystem system = new ExtranSystem { SetReferences = false, DoValidation = false, FillingFromDatabase = true };
            using (SqliteConnection connection = SqliteHelper.Open(path))
            {
                HashSet<string> tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tables.Add(reader.GetString(0));
                        }
                    }
                }
                if (tables.Contains(InfoTable))
                {
                    string epsg = ReadInfo(connection, "EPSG");
                    if (!string.IsNullOrEmpty(epsg))
                    {
                        system.Koordinatenbezugssystem = DotSpatial.Projections.ProjectionInfo.FromEpsgCode(int.Parse(epsg, CultureInfo.InvariantCulture));
                    }
                    system.Projektbezeichnung = ReadInfo(connection, "Projektbezeichnung");
                }

                WKBReader wkbReader = new WKBReader();
                foreach ((Type type, string table) in GetTables().Where(t => tables.Contains(t.table)))
                {
                    Dictionary<string, PropertyInfo> columns = GetColumns(type).ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = $"SELECT * FROM {SqliteHelper.Quote(table)}";
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                BusinessEntity entity = (BusinessEntity)Activator.CreateInstance(type);
                                entity.EvdaniaSystem = system;
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    string name = reader.GetName(i);
                                    object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    if (name.Equals("Id", StringComparison.OrdinalIgnoreCase))
                                    {
                                        entity.Id = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                    }
                                    else if (name.Equals("Geometry", StringComparison.OrdinalIgnoreCase))
                                    {
                                        SetGeometry(entity, value is byte[] wkb ? wkbReader.Read(wkb) : null);
                                    }
                                    else if (columns.TryGetValue(name, out PropertyInfo property))
                                    {
                                        entity.SetProperty(property, value);
                                    }
                                }
                                system.Add(entity);
                                ReadSpecial(connection, entity, tables);
                            }
                        }
                    }
                }
            }
            system.FillingFromDatabase = false;
            system.SetReferences = true;
            system.DoValidation = true;
            system.ModelDatabaseName = path;
            system.ModelDatabase.DatabaseName = path;
            return system;
        }

        private static void WriteInfo(SqliteConnection connection, SqliteTransaction transaction, string key, string value)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = $"INSERT INTO {InfoTable} (Schluessel, Wert) VALUES ($key, $value)";
                command.Parameters.AddWithValue("$key", key);
                command.Parameters.AddWithValue("$value", (object)value ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        private static string ReadInfo(SqliteConnection connection, string key)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT Wert FROM {InfoTable} WHERE Schluessel = $key";
                command.Parameters.AddWithValue("$key", key);
                return command.ExecuteScalar() as string;
            }
        }

        private static bool HasGeometry(Type type)
        {
            return typeof(IPunctualGeometry).IsAssignableFrom(type) || typeof(ILineGeometry).IsAssignableFrom(type)
                || typeof(IMultiPolygonGeometry).IsAssignableFrom(type);
        }

        private static void SetGeometry(BusinessEntity entity, Geometry geometry)
        {
            switch (entity)
            {
                case IPunctualGeometry punkt:
                    punkt.Geometry = geometry as Point;
                    break;
                case ILineGeometry linie:
                    linie.Geometry = geometry as LineString;
                    break;
                case IMultiPolygonGeometry flaeche:
                    flaeche.Geometry = geometry as MultiPolygon ?? (geometry is Polygon polygon ? polygon.Factory.CreateMultiPolygon(new[] { polygon }) : null);
                    break;
            }
        }

        /// <summary>The form in which a value is stored (bool as 0/1, enum as number, lists as BLOB, TimeSpan as minutes, DateTime as text).</summary>
        public static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case bool b:
                    return b ? 1 : 0;
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case TimeSpan t:
                    return t.TotalMinutes;
                case DateTime d:
                    return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case char[] chars:
                    return BLOBConverter.ToBLOB(chars);
                case List<string> strings:
                    return BLOBConverter.ToBLOB(strings);
                case List<double> doubles:
                    return BLOBConverter.ToBLOB(doubles);
                case List<int> ints:
                    return BLOBConverter.ToBLOB(ints);
                case ICollection<EvdaniaKeyValuePair<TimeSpan, double>> pairs:
                    return BLOBConverter.ToBLOB(pairs);
                default:
                    return value;
            }
        }

        private static void WriteSpecial(SqliteConnection connection, SqliteTransaction transaction, BusinessEntity entity)
        {
            if (entity is ITabelle tabelle)
            {
                WriteTabelle(connection, transaction, entity.Id, tabelle.Tabelle);
                if (entity is PumpeDO pumpe && pumpe.TabelleRunterId > 0)
                {
                    WriteTabelle(connection, transaction, pumpe.TabelleRunterId, pumpe.TabelleRunter);
                }
            }
            else if (entity is ZeitmusterDO zeitmuster)
            {
                WriteTabelle(connection, transaction, entity.Id, zeitmuster.ErzeugeTabelle());
            }
            else if (entity is GipsLaengsschnittDO laengsschnitt && !laengsschnitt.Pfad.Empty)
            {
                string knoten = null, kante = null, relation = null;
                for (int i = 0; i <= laengsschnitt.Pfad.CountLinks; i++)
                {
                    bool link = laengsschnitt.Pfad.GetLink(i, ref knoten, ref kante, ref relation);
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = $"INSERT INTO {LaengsschnittTeilTable} (Id, Nummer, Knoten, Kante) VALUES ($id, $nr, $knoten, $kante)";
                        command.Parameters.AddWithValue("$id", entity.Id);
                        command.Parameters.AddWithValue("$nr", i);
                        command.Parameters.AddWithValue("$knoten", link ? knoten : laengsschnitt.Pfad.LastNode);
                        command.Parameters.AddWithValue("$kante", link ? kante : string.Empty);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void WriteTabelle<T>(SqliteConnection connection, SqliteTransaction transaction, int id, IEnumerable<T> rows) where T : EvdaniaKeyValuePair<double, double>
        {
            if (rows == null)
            {
                return;
            }
            int index = 0;
            foreach (T row in rows)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = $"INSERT INTO {TabelleninhalteTable} (Id, Reihenfolge, KeyWert, Wert, Kommentar) VALUES ($id, $nr, $key, $wert, $kommentar)";
                    command.Parameters.AddWithValue("$id", id);
                    command.Parameters.AddWithValue("$nr", index++);
                    command.Parameters.AddWithValue("$key", row.Key);
                    command.Parameters.AddWithValue("$wert", row.Value);
                    command.Parameters.AddWithValue("$kommentar", (object)(row as EvdaniaTableEntry<double, double>)?.Comment ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static FullyObservableCollection<EvdaniaKeyValuePair<double, double>> ReadTabelle(SqliteConnection connection, int id, bool withComment)
        {
            FullyObservableCollection<EvdaniaKeyValuePair<double, double>> result = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT KeyWert, Wert, Kommentar FROM {TabelleninhalteTable} WHERE Id = $id ORDER BY Reihenfolge";
                command.Parameters.AddWithValue("$id", id);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        double key = reader.GetDouble(0);
                        double value = reader.GetDouble(1);
                        result.Add(withComment
                            ? new EvdaniaTableEntry<double, double>(key, value, reader.IsDBNull(2) ? null : reader.GetString(2))
                            : new EvdaniaKeyValuePair<double, double>(key, value));
                    }
                }
            }
            return result;
        }

        private static void ReadSpecial(SqliteConnection connection, BusinessEntity entity, HashSet<string> tables)
        {
            if (entity is ITabelle tabelle && tables.Contains(TabelleninhalteTable))
            {
                tabelle.Tabelle = ReadTabelle(connection, entity.Id, entity is ITabelleKommentar);
                if (entity is PumpeDO pumpe && pumpe.TabelleRunterId > 0)
                {
                    pumpe.TabelleRunter = ReadTabelle(connection, pumpe.TabelleRunterId, false);
                }
            }
            else if (entity is ZeitmusterDO zeitmuster && tables.Contains(TabelleninhalteTable))
            {
                zeitmuster.GetTable(ReadTabelle(connection, entity.Id, false));
            }
            else if (entity is GipsLaengsschnittDO laengsschnitt && tables.Contains(LaengsschnittTeilTable))
            {
                List<(string knoten, string kante)> teile = new List<(string, string)>();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT Knoten, Kante FROM {LaengsschnittTeilTable} WHERE Id = $id ORDER BY Nummer";
                    command.Parameters.AddWithValue("$id", entity.Id);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            teile.Add((reader.IsDBNull(0) ? null : reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
                        }
                    }
                }
                GipsLaengsschnittPfad pfad = new GipsLaengsschnittPfad();
                if (teile.Count >= 2)
                {
                    pfad.AddFirstLink(teile[0].knoten, teile[0].kante, teile[1].knoten);
                    for (int i = 1; i < teile.Count - 1; i++)
                    {
                        pfad.AddLink(false, teile[i + 1].knoten, teile[i].kante);
                    }
                }
                laengsschnitt.Pfad = pfad;
            }
        }
    }
}
