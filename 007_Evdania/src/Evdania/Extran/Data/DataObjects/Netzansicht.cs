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
}
