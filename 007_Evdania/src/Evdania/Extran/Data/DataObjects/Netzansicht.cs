using System.Collections.Generic;
using System.Linq;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>Kind of longitudinal section to show.</summary>
    public enum TypLaengsschnitt
    {
        Standard = 0,
        Ergebnis = 1
    }

    /// <summary>An edge as seen by the longitudinal section path search.</summary>
    public interface IEvdaniaNetzansichtLSLink
    {
        string Name { get; }
        string NameOben { get; }
        string NameUnten { get; }
    }

    /// <summary>A node as seen by the longitudinal section path search.</summary>
    public interface IEvdaniaNetzansichtLSNode
    {
        string Name { get; }

        /// <summary>The edges that end at the node.</summary>
        List<IEvdaniaNetzansichtLSLink> ListIthwLinks { get; }
    }

    public class NetzansichtLSLink : IEvdaniaNetzansichtLSLink
    {
        private readonly KanteDO _kante;

        public NetzansichtLSLink(KanteDO kante)
        {
            _kante = kante;
        }

        public string Name => _kante.Name;
        public string NameOben => _kante.SchachtOben;
        public string NameUnten => _kante.SchachtUnten;
    }

    public class NetzansichtLSNode : IEvdaniaNetzansichtLSNode
    {
        private readonly KnotenDO _knoten;

        public NetzansichtLSNode(KnotenDO knoten)
        {
            _knoten = knoten;
        }

        public string Name => _knoten.Name;

        public List<IEvdaniaNetzansichtLSLink> ListIthwLinks =>
            _knoten.ListRefs.OfType<KanteDO>()
                .Where(k => ReferenceEquals(k.SchachtObenRef, _knoten) || ReferenceEquals(k.SchachtUntenRef, _knoten))
                .Select(k => (IEvdaniaNetzansichtLSLink)new NetzansichtLSLink(k))
                .ToList();
    }

    /// <summary>
    /// The network view that a longitudinal section is taken from: it finds nodes and edges and
    /// shows the section.
    /// </summary>
    public interface IEvdaniaLaengsschnittNetzansicht
    {
        HashSet<string> NetzansichtNodes { get; }
        string DatenbankName { get; }
        bool CheckIsDbAvailable();
        string GetSelectedStartNodeForLaengsschnitt(string skipThisNode);
        string GetSelectedEndNodeForLaengsschnitt(string skipThisNode);
        IEvdaniaNetzansichtLSLink GetNetzansichtLink(string linkName);
        IEvdaniaNetzansichtLSNode GetNetzansichtNode(string nodeName);
        List<string> GetAllOtherLinksOfNode(IEvdaniaNetzansichtLSNode node, IEvdaniaNetzansichtLSLink linkKnown);
        void ShowLaengsschnitt(int id, TypLaengsschnitt laengsschnittDefintion);
    }

    /// <summary>One table (object type) of the catalogue.</summary>
    public class KatalogdefinitionTabelle
    {
        public KatalogdefinitionTabelle(string name, string displayName, string tableName)
        {
            Name = name;
            DisplayName = displayName;
            TableName = tableName;
        }

        /// <summary>The class name, e.g. SchachtDO.</summary>
        public string Name { get; }

        public string DisplayName { get; }

        /// <summary>The database table.</summary>
        public string TableName { get; }
    }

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
