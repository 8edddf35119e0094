using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;

namespace Evdania.Gui.Controls
{
    /// <summary>The catalogue of the object types stored in the model database.</summary>
    public class Katalogdefinition
    {
        public Katalogdefinition(IEnumerable<KatalogdefinitionTabelle> tabellen)
        {
            Tabelle = tabellen.ToList();
        }

        public List<KatalogdefinitionTabelle> Tabelle { get; }

        public KatalogdefinitionTabelle GetTabelle(string name) => Tabelle.FirstOrDefault(t => t.Name == name);
    }
}
