/*
 * Holds the module's settings as a lazily loaded singleton backed by a JSON file. Instance reads
 * the file on first access and, if none exists, first creates its folder and a default file.
 * ConfigFilePath must be set before that first access, because the setter throws afterwards.
 * Commit writes the current instance back to the file, and Rollback repopulates the same instance
 * from the file, discarding unsaved edits. Per-layer settings live in a dictionary keyed by layer
 * name and are reached through Symbology.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace FogProModule.Common.Configuration
{
    class LayerSymbologyConfiguration
    {
        public LayerSymbologyConfiguration()
        {
            LayerSymbology = new Dictionary<string, LayerSymbologyItem>();
        }


        [
           JsonRequired //Newtonsoft ignores private members upon serialisation/deserialisation
        ]
        private Dictionary<string, LayerSymbologyItem> LayerSymbology { get; }

        /// <summary>
        /// Symbology item of a layer, created on first access.
        /// </summary>
        /// <param name="layer">Layer Name</param>
        public LayerSymbologyItem this[string layer]
        {
            // The first lookup of a name stores a new item carrying that name, and later lookups
            // return that stored item, so edits made through the indexer stay until the next
            // Commit.
            get
            {
                LayerSymbology.TryAdd(layer, new LayerSymbologyItem(layer));
                return LayerSymbology[layer];
            }
        }


        internal class LayerSymbologyItem
        {
            public LayerSymbologyItem(string layerName)
            {
                LayerName = layerName;
            }

            public string LayerName { get; private set; }

            public string FilePathLayerStyle { get; set; }


            [JsonIgnore] // Computed from the file path, no need to store it
            public bool FilePathLayerStyleIsValid
            {
                get
                {
                    // File.Exists returns false for a null or empty path, so an item with no style
                    // path reports invalid.
                    return File.Exists(FilePathLayerStyle);
                }
            }
        }
    }

    class FogProConfiguration
    {
        private FogProConfiguration()
        {
        }


        private readonly System.Lazy<LayerSymbologyConfiguration> _symbology = new(() =>
        {
            return new LayerSymbologyConfiguration();
        });

        public LayerSymbologyConfiguration Symbology
        {
            get => _symbology.Value;
        }

        /// <summary>
        /// Single instance of the configuration.
        /// </summary>
        public static FogProConfiguration Instance => _instance.Value;


        public static string ConfigFilePath
        {
            get => _configFilePath;
            set
            {
                // Instance would already have been read from the old path, so a later change would
                // make Commit write to a different file than the settings came from.
                if (_instance.IsValueCreated) throw new InvalidOperationException("Setting the config file path is only permitted before first access!");
                _configFilePath = value;
            }
        }


        /// <summary>
        /// Write config to disk.
        /// </summary>
        public void Commit()
        {
            File.WriteAllText(ConfigFilePath, ToJson());
        }
        public void Rollback()
        {
            JsonConvert.PopulateObject(File.ReadAllText(ConfigFilePath), this);
        }

        private string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
        private static FogProConfiguration Read()
        {
            if (!File.Exists(ConfigFilePath))
            {
                // Creating the folder part of the path first lets WriteAllText succeed on a first
                // run.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));

                File.WriteAllText(ConfigFilePath, new FogProConfiguration().ToJson());
            }

            return FromJson(File.ReadAllText(ConfigFilePath));
        }

        public static FogProConfiguration FromJson(string json) => JsonConvert.DeserializeObject<FogProConfiguration>(json);


        #region private fields

        private static readonly Lazy<FogProConfiguration> _instance = new Lazy<FogProConfiguration>(() =>
        {
            return Read();
        });

        private static string _configFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"evdania", "FOG Pro", "configuration.json");

        #endregion
    }
}
