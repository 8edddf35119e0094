// Stands in for ArcGIS.Desktop.Core.Project of the ArcGIS Pro SDK: the current project, a folder with a JSON ".aprx" file listing its maps, plus a default geodatabase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Core.Events;

namespace ArcGIS.Desktop.Core
{
    public sealed class Project
    {
        /// <summary>The kinds of project items the file can hold, by the name written to it, with the assembly type that reads and makes them.</summary>
        private static readonly Dictionary<string, string> ItemKinds = new Dictionary<string, string>
        {
            ["Map"] = "ArcGIS.Desktop.Mapping.MapProjectItem, ArcGIS.Desktop.Mapping",
        };

        private readonly List<Item> _items = new List<Item>();
        private bool _hasEdits;

        private Project(string projectFile)
        {
            URI = Path.GetFullPath(projectFile);
            Name = Path.GetFileNameWithoutExtension(projectFile);
        }

        /// <summary>The open project, or null.</summary>
        public static Project Current { get; private set; }

        public string Name { get; }

        /// <summary>The path of the project's .aprx file.</summary>
        public string URI { get; }

        /// <summary>Whether the project file is write-protected.</summary>
        public bool ReadOnly => File.Exists(URI) && (File.GetAttributes(URI) & FileAttributes.ReadOnly) != 0;

        public string HomeFolderPath => Path.GetDirectoryName(URI);

        public string DefaultGeodatabasePath => Path.Combine(HomeFolderPath, Name + ".gdb");

        public bool IsEditingEnabled { get; private set; } = true;

        /// <summary>True once an edit operation changed data of the project and the edits were not saved since.</summary>
        public bool HasEdits => _hasEdits;

        /// <summary>Called by the editing part when edits are saved, to raise its completed event.</summary>
        internal static Func<Project, Task> EditsSaved { get; set; }

        public IEnumerable<T> GetItems<T>() where T : Item => _items.OfType<T>().ToList();

        /// <summary>Makes the project folder "LocationPath\Name" with "Name.aprx" and "Name.gdb", closes the current project and opens the new one.</summary>
        public static async Task<Project> CreateAsync(CreateProjectSettings createProjectSettings)
        {
            if (string.IsNullOrWhiteSpace(createProjectSettings?.Name))
            {
                throw new ArgumentException("A project needs a name.", nameof(createProjectSettings));
            }
            string location = string.IsNullOrEmpty(createProjectSettings.LocationPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                : createProjectSettings.LocationPath;
            string folder = Path.Combine(location, createProjectSettings.Name);
            string file = Path.Combine(folder, createProjectSettings.Name + ".aprx");
            if (File.Exists(file))
            {
                throw new InvalidOperationException("The project " + file + " already exists.");
            }
            await CloseCurrentAsync();
            Directory.CreateDirectory(folder);
            var project = new Project(file);
            if (!Directory.Exists(project.DefaultGeodatabasePath))
            {
                SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(project.DefaultGeodatabasePath))).Dispose();
            }
            if (createProjectSettings.TemplateType == TemplateType.Map)
            {
                project._items.Add(MakeItem("Map", "Create", project, "Map"));
            }
            project.Write();
            Current = project;
            await ProjectOpenedAsyncEvent.PublishAsync(new ProjectEventArgs(project, ProjectOpenMode.NewProject));
            return project;
        }

        /// <summary>Closes the current project and opens the .aprx file at the path (or the one .aprx file in the folder at the path).</summary>
        public static async Task<Project> OpenAsync(string path)
        {
            if (Directory.Exists(path))
            {
                var files = Directory.GetFiles(path, "*.aprx");
                if (files.Length != 1)
                {
                    throw new FileNotFoundException("The folder " + path + " does not hold exactly one project file.", path);
                }
                path = files[0];
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The project " + path + " does not exist.", path);
            }
            var project = new Project(path);
            var content = JsonNode.Parse(File.ReadAllText(path)) as JsonObject
                ?? throw new InvalidOperationException("The project " + path + " is no project file.");
            await CloseCurrentAsync();
            if (content["items"] is JsonArray items)
            {
                foreach (var entry in items.OfType<JsonObject>())
                {
                    string kind = (string)entry["kind"];
                    if (kind != null && ItemKinds.ContainsKey(kind))
                    {
                        project._items.Add(MakeItem(kind, "Load", project, entry["state"] as JsonObject ?? new JsonObject()));
                    }
                }
            }
            Current = project;
            await ProjectOpenedAsyncEvent.PublishAsync(new ProjectEventArgs(project, ProjectOpenMode.ExistingProject));
            return project;
        }

        /// <summary>Writes the project's items to its .aprx file.</summary>
        public Task<bool> SaveAsync()
        {
            Write();
            return Task.FromResult(true);
        }

        /// <summary>The edits are in the geodatabases already; saving ends them and raises the completed event with the Save type.</summary>
        public async Task<bool> SaveEditsAsync()
        {
            if (!_hasEdits)
            {
                return true;
            }
            _hasEdits = false;
            if (EditsSaved != null)
            {
                await EditsSaved(this);
            }
            return true;
        }

        public Task<bool> SetIsEditingEnabledAsync(bool enable)
        {
            if (!enable && _hasEdits)
            {
                // The host asks to save or discard first; here the edits must be saved before.
                return Task.FromResult(false);
            }
            IsEditingEnabled = enable;
            return Task.FromResult(true);
        }

        /// <summary>Notes that an edit operation changed data while this project is open.</summary>
        internal void NoteEdits() => _hasEdits = true;

        /// <summary>Adds an item (such as a new map) to the project.</summary>
        internal void AddItem(Item item) => _items.Add(item);

        private void Write()
        {
            var items = new JsonArray();
            foreach (var item in _items)
            {
                if (item.SaveState != null)
                {
                    items.Add(new JsonObject { ["kind"] = item.Kind, ["state"] = item.SaveState() });
                }
            }
            var content = new JsonObject { ["name"] = Name, ["items"] = items };
            File.WriteAllText(URI, content.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>Publishes the closing event for the current project; a subscriber that cancels keeps it open and stops the caller.</summary>
        internal static async Task CloseCurrentAsync()
        {
            var current = Current;
            if (current == null)
            {
                return;
            }
            var args = new ProjectClosingEventArgs(current);
            await ProjectClosingEvent.PublishAsync(args);
            if (args.Cancel)
            {
                throw new InvalidOperationException("Closing the project " + current.Name + " was cancelled.");
            }
            Current = null;
        }

        /// <summary>Makes an item of a kind through the static method of the assembly type that owns the kind.</summary>
        private static Item MakeItem(string kind, string method, Project project, object argument)
        {
            var type = Type.GetType(ItemKinds[kind], throwOnError: true);
            var factory = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                ?? throw new MissingMethodException(type.FullName, method);
            var item = (Item)factory.Invoke(null, new[] { project, argument });
            item.Kind = kind;
            return item;
        }
    }
}
