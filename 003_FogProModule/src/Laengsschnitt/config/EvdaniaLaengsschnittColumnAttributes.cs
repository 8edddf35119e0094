/*
 * Loads display metadata for the columns of the longitudinal-section table from a fixed XML file
 * in the config subfolder of the given path. It answers title, unit and decimal-place queries for
 * each column enum value. The constructor reads the file once and replaces its brace-wrapped
 * strings with resource texts; later lookups search the loaded column list by enum name. If the
 * file or a column entry is missing, titles and units fall back to "???" and digits fall back to
 * 0. GetTitleForEntry and GetEntryForTitle convert between enum names and the extended title, so
 * they round-trip only while those titles are distinct.
 */
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;


namespace FogProModule.Laengsschnitt.config
{

    public class EvdaniaLaengsschnittColumnAttributes
    {
        private readonly string defaultText = "???";
        private readonly string xmlFile = "EvdaniaLaengsschnittTabelleConfigurations.xml";

        /// <summary>
        /// Null until a configuration file has been found and loaded. Each lookup checks for this.
        /// </summary>
        private EvdaniaLaengsschnittTabelle evdaniaLaengsschnittTabelle;


        public EvdaniaLaengsschnittColumnAttributes(string path)
        {
            // A missing file leaves the table null, and later lookups then return the fallback
            // values.
            LoadXmlFile(path);
        }

        /// <summary>
        /// Ermittelt für einen Spalteneintrag den angezeigten Titel.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public bool GetTitleForEntry(string entry, ref string title)
        {
            bool success = false;
            EEvdaniaLaengsschnittColumns column = default(EEvdaniaLaengsschnittColumns);
            // On an unknown entry, title stays unchanged and false is returned. A match yields the
            // extended format; for example, long, short and extension texts A, B and C give "A / B
            // (C)".
            if (EvdaniaLaengsschnittColumnHelper.GetColumnByName(entry, ref column))
            {
                success = true;
                title = GetTitleText(column, true, false);
            }
            return success;
        }

        /// <summary>
        /// Ermittelt zu einem angezeigten Titel den Spalteneintrag.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool GetEntryForTitle(string title, ref string entry)
        {
            bool success = false;
            // Returns the first display column, in enum order, whose extended title equals title
            // exactly, so a duplicate title resolves to the earliest column. With no file loaded,
            // every title is "???", so that string matches the first display column.
            foreach (EEvdaniaLaengsschnittColumns column in Enum.GetValues(typeof(EEvdaniaLaengsschnittColumns)))
            {
                if (EvdaniaLaengsschnittColumnHelper.IsDisplayColumn(column) && GetTitleText(column, true, false) == title)
                {
                    success = true;
                    entry = column.ToString();
                    break;
                }
            }
            return success;
        }

        public List<string> GetAllEntries()
        {
            List<string> result = new List<string>();
            foreach (EEvdaniaLaengsschnittColumns column in Enum.GetValues(typeof(EEvdaniaLaengsschnittColumns)))
            {
                if (EvdaniaLaengsschnittColumnHelper.IsDisplayColumn(column))
                {
                    result.Add(column.ToString());
                }
            }
            // Display columns come back in reverse enum order.
            result.Reverse();
            return result;
        }

        public List<string> GetDefaultEntries()
        {
            // Keeps the helper's order and converts each value to its enum name.
            List<EEvdaniaLaengsschnittColumns> defaultColumns = EvdaniaLaengsschnittColumnHelper.GetDefaultEntries();
            List<string> result = new List<string>();
            foreach (EEvdaniaLaengsschnittColumns column in defaultColumns)
            {
                result.Add(column.ToString());
            }
            return result;
        }

        /// <summary>
        /// Calls with two arguments bind to this overload rather than to the private one with the
        /// optional parameter. They get the short-or-long name, never the extended format.
        /// </summary>
        public string GetTitleText(EEvdaniaLaengsschnittColumns column, bool useLongDescriptor)
        {
            return GetTitleText(column, false, useLongDescriptor);
        }

        public string GetUnitText(EEvdaniaLaengsschnittColumns column)
        {
            EvdaniaLaengsschnittSpalteType evdaniaLaengsschnittSpalteType = GetColumnFromTable(column);
            if (evdaniaLaengsschnittSpalteType != null)
            {
                return evdaniaLaengsschnittSpalteType.Unit;
            }
            return defaultText;
        }

        public short GetDigits(EEvdaniaLaengsschnittColumns column)
        {
            // Ohne Angabe in der Konfiguration werden 0 Nachkommastellen ausgegeben.
            short result = 0;
            EvdaniaLaengsschnittSpalteType evdaniaLaengsschnittSpalteType = GetColumnFromTable(column);
            // The Specified flag tells an absent value from an explicit one. An absent value
            // yields 0.
            if (evdaniaLaengsschnittSpalteType != null && evdaniaLaengsschnittSpalteType.NachkommastellenSpecified)
            {
                result = evdaniaLaengsschnittSpalteType.Nachkommastellen;
            }
            return result;
        }

        private bool LoadXmlFile(string path)
        {
            bool success = false;
            // Resource texts are resolved right after loading, so every later lookup reads the
            // final texts.
            string filePath = Path.Combine(path, "config", xmlFile);
            if (File.Exists(filePath))
            {
                evdaniaLaengsschnittTabelle = EvdaniaLaengsschnittTabelle.LoadFromFile(filePath);
                ReplaceLocalizedStrings(evdaniaLaengsschnittTabelle);
                success = true;
            }
            return success;
        }

        private string GetTitleText(EEvdaniaLaengsschnittColumns column, bool withExtension, bool useLongDescriptor = false)
        {
            EvdaniaLaengsschnittSpalteType evdaniaLaengsschnittSpalteType = GetColumnFromTable(column);
            if (evdaniaLaengsschnittSpalteType != null)
            {
                // The long descriptor takes precedence over withExtension.
                if (useLongDescriptor)
                {
                    return evdaniaLaengsschnittSpalteType.DisplayNameLong;
                }
                if (!withExtension)
                {
                    // Gibt nur ShortName zurück (sofern existent), sonst LongName.
                    if (string.IsNullOrEmpty(evdaniaLaengsschnittSpalteType.DisplayNameShort))
                    {
                        return evdaniaLaengsschnittSpalteType.DisplayNameLong;
                    }
                    return evdaniaLaengsschnittSpalteType.DisplayNameShort;
                }
                else
                {
                    // The format depends on which optional parts exist: long only, "long / short",
                    // "long (extension)" or "long / short (extension)". string.Format ignores
                    // arguments the chosen format does not reference.
                    bool isShort = !string.IsNullOrEmpty(evdaniaLaengsschnittSpalteType.DisplayNameShort);
                    bool isExtension = !string.IsNullOrEmpty(evdaniaLaengsschnittSpalteType.Extension);
                    string format = "{0}";
                    if (isShort && isExtension)
                    {
                        format = "{0} / {1} ({2})";
                    }
                    else if (isShort)
                    {
                        format = "{0} / {1}";
                    }
                    else if (isExtension)
                    {
                        format = "{0} ({2})";
                    }
                    return string.Format(format,
                        evdaniaLaengsschnittSpalteType.DisplayNameLong,
                        evdaniaLaengsschnittSpalteType.DisplayNameShort,
                        evdaniaLaengsschnittSpalteType.Extension);
                }
            }
            return defaultText;
        }

        /// <summary>
        /// Gibt das Element aus der Spaltentabelle, wessen Bezeichnung identisch einem übergebenen Attribut der Spalte ist.
        /// Ist kein passendes Element vorhanden, wird null zurückgegeben.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private EvdaniaLaengsschnittSpalteType GetColumnFromTable(EEvdaniaLaengsschnittColumns column)
        {
            EvdaniaLaengsschnittSpalteType result = null;
            // Linear search for the first item whose Name equals the enum member's name, compared
            // case-sensitively. Null means no entry.
            if (evdaniaLaengsschnittTabelle != null && evdaniaLaengsschnittTabelle.Tabelle != null && evdaniaLaengsschnittTabelle.Tabelle.Spalte != null)
            {
                string columnAsString = column.ToString();
                foreach (EvdaniaLaengsschnittSpalteType item in evdaniaLaengsschnittTabelle.Tabelle.Spalte)
                {
                    if (item.Name == columnAsString)
                    {
                        result = item;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Da zum Teil Strings übersetzt werden sollen, sind sie in geschweiften Klammern in der xml-Datei aufgeführt.
        /// Die Prozedur überprüft die Strings und ersetzt entsprechend.
        /// </summary>
        /// <param name="tabelle"></param>
        private static void ReplaceLocalizedStrings(EvdaniaLaengsschnittTabelle tabelle)
        {
            // Rewrites all four text fields of every loaded item in place.
            foreach (EvdaniaLaengsschnittSpalteType item in tabelle.Tabelle.Spalte)
            {
                item.DisplayNameLong = GetStringFromResources(item.DisplayNameLong);
                item.DisplayNameShort = GetStringFromResources(item.DisplayNameShort);
                item.Extension = GetStringFromResources(item.Extension);
                item.Unit = GetStringFromResources(item.Unit);
            }
        }

        /// <summary>
        /// Gibt den Wert der Resources z.B. als Representation für XML-Name {ExampleName}
        /// </summary>
        /// <param name="nameInXml"></param>
        /// <returns></returns>
        private static string GetStringFromResources(string nameInXml)
        {
            // Only values longer than two characters that start with "{" and end with "}" are
            // looked up, so "{Name}" reads resource Name. Null, empty strings, "{}" and other text
            // come back unchanged. A braced value also comes back unchanged when the resource is
            // missing or the lookup throws.
            if (!string.IsNullOrEmpty(nameInXml) && nameInXml.Count() > 2 && nameInXml.First() == '{' && nameInXml.Last() == '}')
            {
                string resourceName = nameInXml.Substring(1, nameInXml.Length - 2);
                try
                {
                    return Properties.Resources.ResourceManager.GetString(resourceName) ?? nameInXml;
                }
                catch
                {
                    return nameInXml;
                }
            }
            return nameInXml;
        }
    }
}
