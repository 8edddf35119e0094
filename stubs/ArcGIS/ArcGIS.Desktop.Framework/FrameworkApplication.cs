// Stands in for ArcGIS.Desktop.Framework.FrameworkApplication: the host's add-in registry (filled from Config.daml), states, current tool, dock panes and panes.
using System;
using System.Collections.Generic;
using System.Linq;
using Assembly = System.Reflection.Assembly;
using System.Threading.Tasks;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Utilities;

namespace ArcGIS.Desktop.Framework
{
    public static class FrameworkApplication
    {
        // Every registry access takes this lock; it is re-entrant, so constructors may call back.
        private static readonly object Sync = new object();
        private static readonly Dictionary<DamlConfig, Assembly> AddIns = new Dictionary<DamlConfig, Assembly>();
        private static readonly Dictionary<string, DamlComponent> ModuleEntries = new Dictionary<string, DamlComponent>();
        private static readonly Dictionary<string, Module> Modules = new Dictionary<string, Module>();
        private static readonly Dictionary<string, PlugInWrapper> Wrappers = new Dictionary<string, PlugInWrapper>();
        private static readonly Dictionary<string, DamlComponent> DockPaneEntries = new Dictionary<string, DamlComponent>();
        private static readonly Dictionary<string, DockPane> DockPanes = new Dictionary<string, DockPane>();
        private static readonly Dictionary<string, XElement> Conditions = new Dictionary<string, XElement>();
        private static readonly List<ComponentElement> CategoryEntries = new List<ComponentElement>();

        public static FrameworkState State { get; } = new FrameworkState();

        public static DockPaneManager DockPaneManager { get; } = new DockPaneManager();

        public static PaneCollection Panes { get; } = new PaneCollection();

        /// <summary>The DAML id of the current tool, or null.</summary>
        public static string CurrentTool { get; private set; }

        /// <summary>The plug-in of the current tool when it is one of the loaded add-in's tools.</summary>
        public static Tool ActiveTool { get; private set; }

        public static event EventHandler<ActiveToolChangedEventArgs> ActiveToolChanged;

        /// <summary>
        /// Reads the add-in's Config.daml and registers its modules, controls, dock panes, categories and
        /// conditions; the classes are looked up in the add-in assembly. Modules with autoLoad="true" are
        /// created at once, the others when one of their plug-ins is first created.
        /// </summary>
        public static DamlConfig LoadAddIn(string damlPath, Assembly addIn)
        {
            DamlConfig config = DamlConfig.Load(damlPath);
            lock (Sync)
            {
                AddIns[config] = addIn;
                foreach (DamlComponent module in config.Modules)
                {
                    ModuleEntries[module.Id] = module;
                }

                foreach (DamlComponent control in config.Controls)
                {
                    Wrappers[control.Id] = new PlugInWrapper(control);
                }

                foreach (DamlComponent dockPane in config.DockPanes)
                {
                    DockPaneEntries[dockPane.Id] = dockPane;
                }

                foreach (KeyValuePair<string, XElement> condition in config.Conditions)
                {
                    Conditions[condition.Key] = condition.Value;
                }

                CategoryEntries.AddRange(config.CategoryComponents.Select(c => new ComponentElement(c)));
            }

            foreach (DamlComponent module in config.Modules.Where(m => m.AutoLoad))
            {
                FindModule(module.Id);
            }

            return config;
        }

        /// <summary>The module with this DAML id, created and initialized on first use; null for an unknown id.</summary>
        public static Module FindModule(string id)
        {
            lock (Sync)
            {
                if (id == null || !ModuleEntries.TryGetValue(id, out DamlComponent entry))
                {
                    return null;
                }

                if (Modules.TryGetValue(id, out Module module))
                {
                    return module;
                }

                module = (Module)CreateInstance(entry);
                module.ID = id;
                Modules[id] = module;
                if (!module.Initialize())
                {
                    Modules.Remove(id);
                    throw new InvalidOperationException($"Module {id} refused to initialize.");
                }

                return module;
            }
        }

        /// <summary>The wrapper of the DAML control with this id (null if unknown); create makes the plug-in at once.</summary>
        public static IPlugInWrapper GetPlugInWrapper(string id, bool create = false)
        {
            PlugInWrapper wrapper;
            lock (Sync)
            {
                if (id == null || !Wrappers.TryGetValue(id, out wrapper))
                {
                    return null;
                }
            }

            if (create)
            {
                wrapper.GetPlugIn();
            }

            return wrapper;
        }

        /// <summary>
        /// Makes the tool with this id the current tool: the previous tool is deactivated, the new one created
        /// if needed and activated. An id that no loaded add-in declares (a host tool) only becomes CurrentTool.
        /// </summary>
        public static async Task SetCurrentToolAsync(string id)
        {
            if (id == CurrentTool)
            {
                return;
            }

            string previousId = CurrentTool;
            Tool previous = ActiveTool;
            Tool next = (GetPlugInWrapper(id) as PlugInWrapper)?.GetPlugIn() as Tool;
            CurrentTool = id;
            ActiveTool = next;
            if (previous != null)
            {
                await previous.OnToolDeactivateAsync(false);
            }

            if (next != null)
            {
                await next.OnToolActivateAsync(false);
            }

            ActiveToolChanged?.Invoke(null, new ActiveToolChangedEventArgs(previousId, id));
        }

        /// <summary>Closes the host: every created module that agrees to unload is uninitialized.</summary>
        public static void Close()
        {
            List<Module> modules;
            lock (Sync)
            {
                modules = Modules.Values.ToList();
                Modules.Clear();
            }

            foreach (Module module in modules.Where(m => m.CanUnload()))
            {
                module.Uninitialize();
            }
        }

        internal static IEnumerable<ComponentElement> GetCategory(string category)
        {
            lock (Sync)
            {
                return CategoryEntries.Where(c => c.Category == category).ToList();
            }
        }

        internal static DockPane FindDockPane(string id)
        {
            lock (Sync)
            {
                if (id == null || !DockPaneEntries.TryGetValue(id, out DamlComponent entry))
                {
                    return null;
                }

                if (!DockPanes.TryGetValue(id, out DockPane pane))
                {
                    FindModule(entry.ModuleId);
                    pane = (DockPane)CreateInstance(entry);
                    pane.ID = id;
                    pane.Caption ??= entry.Caption;
                    DockPanes[id] = pane;
                }

                return pane;
            }
        }

        internal static object CreatePlugIn(DamlComponent entry)
        {
            lock (Sync)
            {
                FindModule(entry.ModuleId);
                return CreateInstance(entry);
            }
        }

        /// <summary>
        /// A DAML condition: the id of an insertCondition (its children all hold) or else a state id.
        /// No condition is always met.
        /// </summary>
        internal static bool IsConditionMet(string condition)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return true;
            }

            XElement element;
            lock (Sync)
            {
                Conditions.TryGetValue(condition, out element);
            }

            return element == null ? State.Contains(condition) : element.Elements().All(IsMet);
        }

        private static bool IsMet(XElement expression)
        {
            switch (expression.Name.LocalName)
            {
                case "state":
                    return State.Contains((string)expression.Attribute("id"));
                case "or":
                    return expression.Elements().Any(IsMet);
                case "not":
                    return !expression.Elements().All(IsMet);
                default:
                    return expression.Elements().All(IsMet);
            }
        }

        private static object CreateInstance(DamlComponent entry)
        {
            Assembly assembly = AddIns[entry.Config];
            string className = entry.ClassName;
            Type type = assembly.GetType(className)
                ?? (entry.Config.DefaultNamespace == null ? null : assembly.GetType(entry.Config.DefaultNamespace + "." + className))
                ?? throw new TypeLoadException($"DAML {entry.Kind} {entry.Id}: class {className} is not in {assembly.GetName().Name}.");
            return Activator.CreateInstance(type, nonPublic: true);
        }
    }

    /// <summary>The host's set of active states (FrameworkApplication.State).</summary>
    public sealed class FrameworkState
    {
        private readonly HashSet<string> _active = new HashSet<string>();

        internal FrameworkState()
        {
        }

        public void Activate(string stateId)
        {
            lock (_active)
            {
                _active.Add(stateId);
            }
        }

        public void Deactivate(string stateId)
        {
            lock (_active)
            {
                _active.Remove(stateId);
            }
        }

        public bool Contains(string stateId)
        {
            lock (_active)
            {
                return _active.Contains(stateId);
            }
        }
    }

    /// <summary>FrameworkApplication.DockPaneManager.</summary>
    public sealed class DockPaneManager
    {
        internal DockPaneManager()
        {
        }

        /// <summary>The dock pane with this DAML id, created on first use; null for an id no add-in declares.</summary>
        public DockPane Find(string id) => FrameworkApplication.FindDockPane(id);
    }

    /// <summary>FrameworkApplication.Panes: the panes of the central area.</summary>
    public sealed class PaneCollection
    {
        internal PaneCollection()
        {
        }

        public Pane ActivePane { get; internal set; }
    }
}
