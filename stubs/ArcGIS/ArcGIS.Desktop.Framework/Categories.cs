// Stands in for ArcGIS.Desktop.Framework.Categories and ComponentElement: the DAML category entries of the loaded add-ins.
using System.Collections.Generic;
using ArcGIS.Desktop.Framework.Utilities;

namespace ArcGIS.Desktop.Framework
{
    public static class Categories
    {
        /// <summary>The entries registered in this category, in DAML order; empty for an unknown category.</summary>
        public static IEnumerable<ComponentElement> GetComponentElements(string category) => FrameworkApplication.GetCategory(category);
    }

    public sealed class ComponentElement
    {
        private readonly DamlComponent _component;

        internal ComponentElement(DamlComponent component)
        {
            _component = component;
        }

        public string ID => _component.Id;

        internal string Category => _component.Category;

        /// <summary>An attribute of the insertComponent element or of its content child; null when missing.</summary>
        public string ReadAttribute(string name) => _component.ReadAttribute(name);
    }
}
