// Stands in for the host's reader of an add-in's Config.daml (modules, controls, dock panes, categories, conditions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ArcGIS.Desktop.Framework.Utilities
{
    /// <summary>
    /// The parts of a Config.daml the host needs. Element names are matched without their XML namespace.
    /// </summary>
    public sealed class DamlConfig
    {
        private readonly List<DamlComponent> _modules = new List<DamlComponent>();
        private readonly List<DamlComponent> _controls = new List<DamlComponent>();
        private readonly List<DamlComponent> _dockPanes = new List<DamlComponent>();
        private readonly List<DamlComponent> _categoryComponents = new List<DamlComponent>();
        private readonly Dictionary<string, XElement> _conditions = new Dictionary<string, XElement>();

        private DamlConfig(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>The root's defaultNamespace; a className without it is looked up under it.</summary>
        public string DefaultNamespace { get; private set; }

        public IReadOnlyList<DamlComponent> Modules => _modules;

        /// <summary>Every element with an id and a className under a module's controls (button, tool, gallery, checkBox, ...).</summary>
        public IReadOnlyList<DamlComponent> Controls => _controls;

        public IReadOnlyList<DamlComponent> DockPanes => _dockPanes;

        /// <summary>The insertComponent entries of updateCategory / insertCategory, in document order.</summary>
        public IReadOnlyList<DamlComponent> CategoryComponents => _categoryComponents;

        /// <summary>insertCondition elements by id.</summary>
        public IReadOnlyDictionary<string, XElement> Conditions => _conditions;

        public static DamlConfig Load(string path)
        {
            XElement root = XDocument.Load(path).Root ?? throw new FormatException($"{path} has no root element.");
            if (root.Name.LocalName != "ArcGIS")
            {
                throw new FormatException($"{path} is not a DAML file: the root is <{root.Name.LocalName}>.");
            }

            var config = new DamlConfig(path) { DefaultNamespace = (string)root.Attribute("defaultNamespace") };

            foreach (XElement module in Children(root, "modules").SelectMany(m => Children(m, "insertModule")))
            {
                var moduleComponent = new DamlComponent(config, "insertModule", null, null, module);
                config._modules.Add(moduleComponent);
                foreach (XElement control in Children(module, "controls").SelectMany(c => c.Elements()))
                {
                    if (control.Attribute("id") != null && control.Attribute("className") != null)
                    {
                        config._controls.Add(new DamlComponent(config, control.Name.LocalName, moduleComponent.Id, null, control));
                    }
                }

                foreach (XElement dockPane in Children(module, "dockPanes").SelectMany(d => Children(d, "dockPane")))
                {
                    config._dockPanes.Add(new DamlComponent(config, "dockPane", moduleComponent.Id, null, dockPane));
                }
            }

            foreach (XElement category in Children(root, "categories").SelectMany(c => c.Elements()))
            {
                string name = (string)category.Attribute("refID") ?? (string)category.Attribute("id");
                foreach (XElement component in Children(category, "insertComponent"))
                {
                    config._categoryComponents.Add(new DamlComponent(config, "insertComponent", null, name, component));
                }
            }

            foreach (XElement condition in Children(root, "conditions").SelectMany(c => Children(c, "insertCondition")))
            {
                config._conditions[(string)condition.Attribute("id")] = condition;
            }

            return config;
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
            => parent.Elements().Where(e => e.Name.LocalName == localName);
    }

    /// <summary>One DAML element with an id: a module, a control, a dock pane or a category entry.</summary>
    public sealed class DamlComponent
    {
        internal DamlComponent(DamlConfig config, string kind, string moduleId, string category, XElement element)
        {
            Config = config;
            Kind = kind;
            ModuleId = moduleId;
            Category = category;
            Element = element;
        }

        public DamlConfig Config { get; }

        /// <summary>The element name: insertModule, button, tool, gallery, checkBox, dockPane, insertComponent, ...</summary>
        public string Kind { get; }

        /// <summary>The id of the module that declares the control or dock pane.</summary>
        public string ModuleId { get; }

        /// <summary>The category of an insertComponent entry.</summary>
        public string Category { get; }

        public XElement Element { get; }

        public string Id => ReadAttribute("id");

        public string ClassName => ReadAttribute("className");

        public string Caption => ReadAttribute("caption");

        public string Condition => ReadAttribute("condition");

        public string LargeImage => ReadAttribute("largeImage");

        public bool AutoLoad => string.Equals(ReadAttribute("autoLoad"), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>An attribute of the element itself, else of its content child; null when neither has it.</summary>
        public string ReadAttribute(string name)
        {
            return (string)Element.Attribute(name)
                ?? (string)Element.Elements().FirstOrDefault(e => e.Name.LocalName == "content")?.Attribute(name);
        }
    }
}
