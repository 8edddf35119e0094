// Stands in for ArcGIS.Desktop.Core.CreateProjectSettings and TemplateType of the ArcGIS Pro SDK: what Project.CreateAsync makes.
namespace ArcGIS.Desktop.Core
{
    public enum TemplateType
    {
        Untitled,
        Map,
        Catalog,
        GlobalScene,
        LocalScene,
    }

    public class CreateProjectSettings
    {
        /// <summary>The project's name; the project folder and its .aprx file take it.</summary>
        public string Name { get; set; }

        /// <summary>The folder in which the project folder is made.</summary>
        public string LocationPath { get; set; }

        /// <summary>Map gives the new project one empty map; the others give none.</summary>
        public TemplateType TemplateType { get; set; } = TemplateType.Untitled;
    }
}
